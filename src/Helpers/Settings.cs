/*
 * Keeps the last search text in the platform's settings store under its property name; it reads as
 * an empty string until a value is saved.
 */
using Plugin.Settings;

namespace Helpers
{
    public static class Settings
    {
        public static string SearchText
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(SearchText), string.Empty); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(SearchText), value); }
        }
    }
}
