// Stand-in for MilaVan's backend service, run in this process: it keeps accounts, social users and
// subscriptions in a state file under the home folder, and serves the content tables from
// service-data.json. Social sign-in is a plain stand-in: the provider's profile comes from that file.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    static class Backend
    {
        static readonly object gate = new object();

        static JObject Data => JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "service-data.json")));

        static string StatePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".milavan-service", "state.json");

        static Exception Refuse(HttpStatusCode status, string message) => new MobileServiceInvalidOperationException(message, status);

        internal static JArray Table(string name) => (JArray)Data["tables"][name] ?? throw Refuse(HttpStatusCode.NotFound, "No table " + name);

        internal static JObject SignIn(MobileServiceAuthenticationProvider provider) => Change(state =>
        {
            var profile = (JObject)Data["profiles"][provider.ToString()];
            var userId = provider + ":" + (string)(profile["email"] ?? profile["screen_name"]);
            var users = (JObject)state["users"];
            if (users[userId] == null)
                users[userId] = new JObject { ["provider"] = provider.ToString(), ["premiumSubscription"] = false };
            return NewSession(state, userId);
        });

        internal static JToken Invoke(string api, HttpMethod method, JToken body, string token) => Change(state =>
        {
            var users = (JObject)state["users"];
            var caller = token == null ? null : (string)state["tokens"][token];
            switch (api)
            {
                case "CustomRegistration":
                    var email = Email(body);
                    if (users[email] != null)
                        throw Refuse(HttpStatusCode.Conflict, "An account with this email already exists.");
                    users[email] = new JObject
                    {
                        ["passwordHash"] = Hash((string)body["password"]),
                        ["firstName"] = body["firstName"],
                        ["lastName"] = body["lastName"],
                        ["premiumSubscription"] = false,
                    };
                    return new JObject { ["userId"] = email };
                case "CustomLogin":
                    var account = users[Email(body)];
                    if (account?["passwordHash"] == null || (string)account["passwordHash"] != Hash((string)body["password"]))
                        throw Refuse(HttpStatusCode.Unauthorized, "Wrong email or password.");
                    return NewSession(state, Email(body));
                case "getuserdetails":
                    return Data["profiles"][(string)Caller(users, caller)["provider"] ?? ""] ?? throw Refuse(HttpStatusCode.NotFound, "No social profile.");
                case "SocialUserDetails":
                    Caller(users, caller).Merge(new JObject { ["email"] = body["email"], ["firstName"] = body["firstName"], ["lastName"] = body["lastName"] });
                    return new JObject();
                case "UserSubscription":
                    Caller(users, caller).Merge(new JObject
                    {
                        ["premiumSubscription"] = body["premiumSubscription"],
                        ["expiryDate"] = body["expiryDate"],
                        ["receipt"] = body["receipt"],
                    });
                    return new JObject();
                default:
                    throw Refuse(HttpStatusCode.NotFound, "No API " + api);
            }
        });

        static T Change<T>(Func<JObject, T> change)
        {
            lock (gate)
            {
                var state = File.Exists(StatePath) ? JObject.Parse(File.ReadAllText(StatePath))
                    : new JObject { ["users"] = new JObject(), ["tokens"] = new JObject() };
                var answer = change(state);
                Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
                File.WriteAllText(StatePath, state.ToString());
                return answer;
            }
        }

        static JObject NewSession(JObject state, string userId)
        {
            var token = Guid.NewGuid().ToString("N");
            state["tokens"][token] = userId;
            return new JObject
            {
                ["userId"] = userId,
                ["mobileServiceAuthenticationToken"] = token,
                ["premiumSubscription"] = state["users"][userId]["premiumSubscription"],
            };
        }

        static JObject Caller(JObject users, string caller) =>
            (caller == null ? null : (JObject)users[caller]) ?? throw Refuse(HttpStatusCode.Unauthorized, "Sign in first.");

        static string Email(JToken body) => ((string)body["email"] ?? "").Trim().ToLowerInvariant();

        static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
    }
}
