/*
 * Record type for the UserDetails SQLite table, holding one user's token and premium subscription
 * flag, keyed by userId.
 */
using System;
using SQLite;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;

namespace MilaVan.Models
{
    public class UserDetails
    {
        public UserDetails() { }

        /// <summary>
        /// The key is what InsertOrReplace and Update match on.
        /// </summary>
        [PrimaryKey]
        public string userId { get; set; }
        public string mobileServiceAuthenticationToken { get; set; }
        public Boolean premiumSubscription { get; set; }
    }
}
