// Stand-in for the settings plugin: a small key-value store kept for the app's run.
using System.Collections.Generic;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static AppSettings Current { get; } = new AppSettings();
    }

    public class AppSettings
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetValueOrDefault(string key, string defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value)
        {
            values[key] = value;
            return true;
        }
    }
}
