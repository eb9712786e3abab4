// Stand-in for the backend service's client library: the service can't be had here, so the client
// calls the in-process service (Backend.cs) as it would call it over the network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public enum MobileServiceAuthenticationProvider { Facebook, Twitter, WindowsAzureActiveDirectory }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }
        public string MobileServiceAuthenticationToken { get; set; }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    public class MobileServiceClient
    {
        public MobileServiceClient(string applicationUri)
        {
            // The address is kept but nothing is sent to it: API calls, sign-in and pulls all
            // reach Backend in this process, whereas the library sends HTTP requests to this
            // address.
            ApplicationUri = new Uri(applicationUri);
            SyncContext = new MobileServiceSyncContext();
        }

        public Uri ApplicationUri { get; }
        public MobileServiceUser CurrentUser { get; set; }
        public MobileServiceSyncContext SyncContext { get; }

        /// <summary>Calls a custom API with a JSON body; the current user's token goes with it.</summary>
        public Task<JToken> InvokeApiAsync(string apiName, JToken body) => Call(apiName, body, HttpMethod.Post);

        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters) =>
            Call(apiName, parameters == null ? null : JObject.FromObject(parameters), method);

        Task<JToken> Call(string apiName, JToken body, HttpMethod method)
        {
            var token = CurrentUser?.MobileServiceAuthenticationToken;
            return MainLoop.Background(() => Backend.Invoke(apiName, method, body, token));
        }

        /// <summary>Signs in with a social provider through the sign-in stand-in.</summary>
        public async Task<MobileServiceUser> LoginAsync(Context context, MobileServiceAuthenticationProvider provider)
        {
            // The context is not used and no sign-in page opens, unlike the library, which shows
            // the provider's sign-in in a browser. The session comes straight from Backend.SignIn.
            var answer = await MainLoop.Background(() => Backend.SignIn(provider));
            CurrentUser = new MobileServiceUser((string)answer["userId"]) { MobileServiceAuthenticationToken = (string)answer["mobileServiceAuthenticationToken"] };
            return CurrentUser;
        }

        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        public IMobileServiceSyncTable<T> GetSyncTable<T>() => new MobileServiceSyncTable<T>(SyncContext);
    }
}

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public class MobileServiceSyncContext
    {
        internal MobileServiceSQLiteStore Store { get; private set; }

        public bool IsInitialized => Store != null;

        public Task InitializeAsync(MobileServiceSQLiteStore store) => Task.Run(() =>
        {
            store.CreateTables();
            Store = store;
        });
    }

    public interface IMobileServiceSyncTable<T>
    {
        Task PullAsync();
        Task<List<T>> ToListAsync();
    }

    class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        readonly MobileServiceSyncContext context;

        public MobileServiceSyncTable(MobileServiceSyncContext context)
        {
            this.context = context;
        }

        string TableName => typeof(T).Name;

        MobileServiceSQLiteStore Store => context.Store ?? throw new InvalidOperationException("SyncContext is not yet initialized.");

        /// <summary>Brings the service's rows of this table into the offline store.</summary>
        public async Task PullAsync()
        {
            var rows = await MainLoop.Background(() => Backend.Table(TableName));
            Store.Upsert(TableName, rows);
        }

        public Task<List<T>> ToListAsync() => MainLoop.Background(() => Store.Read(TableName).Select(row => row.ToObject<T>()).ToList());
    }
}

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    /// <summary>The offline store: each table's rows kept as JSON by id, in SQLite through sqlite-net.</summary>
    public class MobileServiceSQLiteStore
    {
        readonly string path;
        readonly List<string> tables = new List<string>();

        public MobileServiceSQLiteStore(string path)
        {
            this.path = path;
        }

        public void DefineTable<T>() => tables.Add(typeof(T).Name);

        SQLite.SQLiteConnection Open() => new SQLite.SQLiteConnection(path);

        internal void CreateTables()
        {
            // Each table gets only an id column and a json column that holds the whole row, unlike
            // the library's store, which makes one column for each property of the defined type.
            using (var db = Open())
                foreach (var table in tables)
                    db.Execute($"CREATE TABLE IF NOT EXISTS [{table}] (id TEXT PRIMARY KEY, json TEXT NOT NULL)");
        }

        void CheckDefined(string table)
        {
            if (!tables.Contains(table))
                throw new InvalidOperationException($"Table '{table}' is not defined.");
        }

        internal void Upsert(string table, JArray rows)
        {
            CheckDefined(table);
            using (var db = Open())
                db.RunInTransaction(() =>
                {
                    foreach (var row in rows)
                        db.Execute($"INSERT OR REPLACE INTO [{table}] (id, json) VALUES (?, ?)", (string)row["id"], row.ToString());
                });
        }

        internal List<JObject> Read(string table)
        {
            CheckDefined(table);
            using (var db = Open())
                return db.QueryScalars<string>($"SELECT json FROM [{table}] ORDER BY rowid").Select(JObject.Parse).ToList();
        }
    }
}
