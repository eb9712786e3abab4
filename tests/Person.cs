/*
 * Drives the app through a Phone by the text of its screen, so each test acts on what a user would
 * see. Each Person redirects the console into its own Log and, unless given a folder, keeps its
 * data in a new temporary one. Tests are not run in parallel, since Console and the app's state
 * are shared across the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Uses the app through the phone as a person does: by what the screen says.</summary>
class Person
{
    public Person(string storage = null)
    {
        // Passing an earlier Person's Storage reopens the app on the same data.
        Storage = storage ?? Path.Combine(Path.GetTempPath(), "milavan-test-" + Guid.NewGuid().ToString("N"));
        Console.SetOut(Log);
        Phone = new Phone(Storage);
        Screen = Phone.Screen();
    }

    public string Storage { get; }
    public Phone Phone { get; }
    public StringWriter Log { get; } = new StringWriter();
    public string Screen { get; private set; }

    public string Do(string command) => Screen = Phone.Command(command);

    public string Look() => Screen = Phone.Screen();

    /// <summary>
    /// Tap and Type return the new screen and also store it in Screen.
    /// </summary>
    public string Tap(string text) => Do("tap " + Number(text));

    /// <summary>
    /// The colon keeps a field such as Email from matching other lines that merely mention the
    /// word.
    /// </summary>
    public string Type(string field, string text) => Do($"type {Number(field + ":")} {text}");

    int Number(string text)
    {
        // Takes the first numbered line containing the text, so "  3. [Sign In]" is trimmed to "3.
        // [Sign In]", split at the dot, and gives 3.
        var line = Screen.Split('\n').FirstOrDefault(l => Regex.IsMatch(l, @"^\s*\d+\. ") && l.Contains(text));
        Assert.True(line != null, $"'{text}' is not on the screen:\n{Screen}");
        return int.Parse(line.Trim().Split('.')[0]);
    }

    public void SignUp(string email, string password = "secret123")
    {
        Tap("[Sign Up]");
        Type("First Name", "Ann");
        Type("Last Name", "Lee");
        Type("Email", email);
        Type("Password", password);
        Type("Confirm Password", password);
        Tap("[Register]");
    }

    public static string NewEmail() => Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
}
