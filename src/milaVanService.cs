using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using MilaVan.Models;
using Newtonsoft.Json.Linq;

namespace MilaVan
{
    /// <summary>
    /// The app's one way to the backend service, through MilaVan.Client: accounts, the signed-in
    /// user, and the content kept in the offline store.
    /// </summary>
    public class milaVanService
    {
        static readonly milaVanService defaultInstance = new milaVanService();
        UserDetails currentUser;

        milaVanService()
        {
        }

        public static milaVanService DefaultService
        {
            get { return defaultInstance; }
        }

        public List<MainMenu> Items { get; private set; }
        public List<Category> Categories { get; private set; }
        public List<ContentHTML> Content { get; private set; }

        /// <summary>
        /// Opens the offline store once per client. The splash screen waits on this on the main
        /// thread, so nothing here may continue on that thread.
        /// </summary>
        public async Task InitializeStoreAsync()
        {
            if (MilaVan.Client.SyncContext.IsInitialized)
                return;
            var store = new MobileServiceSQLiteStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "syncstore.db"));
            store.DefineTable<MainMenu>();
            store.DefineTable<Category>();
            store.DefineTable<ContentHTML>();
            await MilaVan.Client.SyncContext.InitializeAsync(store).ConfigureAwait(false);
        }

        /// <summary>Pulls the three tables into the offline store, then reads the lists from it.</summary>
        public async Task SyncAsync()
        {
            var menuTable = MilaVan.Client.GetSyncTable<MainMenu>();
            var categoryTable = MilaVan.Client.GetSyncTable<Category>();
            var contentTable = MilaVan.Client.GetSyncTable<ContentHTML>();
            await menuTable.PullAsync();
            await categoryTable.PullAsync();
            await contentTable.PullAsync();
            Categories = await categoryTable.ToListAsync();
            Content = await contentTable.ToListAsync();
            Items = await menuTable.ToListAsync();
        }

        public bool CheckEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// True when the service accepts the email and password; the user it answers is stored and
        /// becomes the current user.
        /// </summary>
        public async Task<bool> CheckLogin(string email, string password)
        {
            JToken result;
            try
            {
                result = await MilaVan.Client.InvokeApiAsync("CustomLogin", new JObject { ["email"] = email, ["password"] = password });
            }
            catch (MobileServiceInvalidOperationException)
            {
                return false;
            }
            var user = result.ToObject<UserDetails>();
            MilaVan.MiDb.addUserDetailsToDb(user);
            UpdateCurrentUser(user);
            return true;
        }

        /// <summary>False when the service refuses the account, as for an email already registered.</summary>
        public async Task<bool> RegisterUser(string email, string password, string firstName, string lastName)
        {
            try
            {
                await MilaVan.Client.InvokeApiAsync("CustomRegistration", new JObject { ["email"] = email, ["password"] = password, ["firstName"] = firstName, ["lastName"] = lastName });
                return true;
            }
            catch (MobileServiceInvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Makes the user the one the client signs its calls with; null signs out.</summary>
        public void UpdateCurrentUser(UserDetails user)
        {
            currentUser = user;
            MilaVan.Client.CurrentUser = user == null ? null : new MobileServiceUser(user.userId) { MobileServiceAuthenticationToken = user.mobileServiceAuthenticationToken };
        }

        public Task SendFbOrTwitterDetailsToServer(string emailAddress, string token, string firstName, string lastName)
        {
            return MilaVan.Client.InvokeApiAsync("SocialUserDetails", new JObject { ["email"] = emailAddress, ["token"] = token, ["firstName"] = firstName, ["lastName"] = lastName });
        }

        public bool IsPremiumSubscription()
        {
            return currentUser != null && currentUser.premiumSubscription;
        }

        /// <summary>The query string that an @AUTH@ link gets: empty with no user.</summary>
        public string GetAuthQS()
        {
            if (currentUser == null)
                return string.Empty;
            return string.Format("userId={0}&token={1}", Uri.EscapeDataString(currentUser.userId), Uri.EscapeDataString(currentUser.mobileServiceAuthenticationToken ?? string.Empty));
        }

        /// <summary>Sets the current user's subscription, stores it and tells the service.</summary>
        public async Task ChangeUserSubscription(bool premiumSubscription, string expiryDate, string receipt)
        {
            if (currentUser == null)
                return;
            currentUser.premiumSubscription = premiumSubscription;
            MilaVan.MiDb.UpdateUserDetails(currentUser);
            await MilaVan.Client.InvokeApiAsync("UserSubscription", new JObject { ["premiumSubscription"] = premiumSubscription, ["expiryDate"] = expiryDate, ["receipt"] = receipt });
        }
    }
}
