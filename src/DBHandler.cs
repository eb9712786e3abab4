/*
 * Keeps the signed-in user's details in a local SQLite database. The constructor resolves the
 * database path and opens the connection. On first run, that path lookup copies a bundled
 * milaVan.db from the Android assets into the personal folder. The constructor then creates the
 * UserDetails table, logging instead of throwing if that fails. The assembly attribute registers
 * the class with DependencyService. The two read methods share one static lock across instances,
 * while the insert, delete and update methods do not take it.
 */
using System.IO;
using SQLite;
using MilaVan.Models;
using System.Collections.Generic;
using System.Linq;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(MilaVan.DBHandler))]
namespace MilaVan
{
    public class DBHandler
    {
        SQLiteConnection MiSDB;
        static object locker = new object();
        public DBHandler()
        {
            // With storeDateTimeAsTicks false, DateTime values are stored as text rather than tick
            // counts.
            MiSDB = new SQLiteConnection(DatabasePathUser, storeDateTimeAsTicks: false);

            try
            {
                // CreateTable also adds columns missing from an existing table.
                MiSDB.CreateTable<UserDetails>();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Table Creation error : " + e.Message);
            }
        }
        string DatabasePathUser
        {
            get
            {
                var fileName = "milaVan.db";
                var documentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);
                    // The copy runs only when no file exists, so stored user data survives
                    // restarts.
                    if (!File.Exists(documentsPath))
                    {
                        // Load DB file stream from resources

                        using (BinaryReader br = new BinaryReader(Forms.Context.Assets.Open(fileName)))
                        {
                            // Write stream into application data directory on device
                            using (BinaryWriter bw = new BinaryWriter(new FileStream(documentsPath, FileMode.Create)))
                            {
                                // Copies in 2048-byte chunks until Read returns 0 at end of
                                // stream.
                                byte[] buffer = new byte[2048];
                                int length = 0;
                                while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                                    bw.Write(buffer, 0, length);
                            }
                        }
                    }
                GC.Collect();
                return documentsPath;
            }
        }
        public List<UserDetails> GetItems()
        {
            lock (locker)
            {
                // Loads the whole table into memory.
                return (from i in MiSDB.Table<UserDetails>() select i).ToList();
            }
        }
        public List<UserDetails> getUserDetailsForUserId(string userId)
        {
            lock (locker)
            {
                // The ? placeholder binds userId as a parameter; no match gives an empty list.
                return MiSDB.Query<UserDetails>("SELECT * FROM [UserDetails] WHERE [userId] = ?", userId);
            }
        }
        public void addUserDetailsToDb(UserDetails userDetails)
        {
            // Replaces any existing row with the same userId key; the status is the affected row
            // count.
            int status = MiSDB.InsertOrReplace(userDetails);
            System.Console.WriteLine("Insertion Status = " + status);
        }
        //To remove database entries On logOut
        public void deleteUserDetailsOnLogout()
        {
            // Clears every row, not just the current user's.
            MiSDB.DeleteAll<UserDetails>();
        }
        //Update the Database
        public void UpdateUserDetails(UserDetails userDetails)
        {
            // Matches by primary key; a userId with no row gives status 0 and no insert.
            int status = MiSDB.Update(userDetails);
            System.Console.WriteLine("Update Status = " + status);
        }
    }
}
