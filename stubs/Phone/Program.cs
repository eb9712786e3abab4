// The phone stand-in's start: shows the app's screen and reads a person's commands from the terminal.
using System;
using System.IO;

var storage = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".milavan-phone");
var phone = new Phone(storage);
Console.WriteLine(phone.Screen());
Console.WriteLine("commands: tap N, type N TEXT, back, rotate, ok, cancel, quit");
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null)
    Console.WriteLine(phone.Command(line));
