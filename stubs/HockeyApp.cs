// Stand-in for the HockeyApp analytics library: each event and registration is written to the log.
using System;

namespace HockeyApp
{
    public static class MetricsManager
    {
        public static void TrackEvent(string eventName) => Console.WriteLine("HockeyApp event: " + eventName);
    }
}

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        public static void Register(global::Android.Content.Context context, string appId) => Console.WriteLine("HockeyApp crash reports for " + appId);
    }
}

namespace HockeyApp.Android.Metrics
{
    public static class MetricsManager
    {
        public static void Register(global::Android.App.Application application, string appId) => Console.WriteLine("HockeyApp metrics for " + appId);
    }
}
