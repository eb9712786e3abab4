// Stand-in for the Android runtime that MilaVan's Android start runs on: no device here, so the
// activity, its context, resources and package data are plain objects the phone (stubs/Phone) drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();
        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => PackageManager.Manifest.Root.Attribute("package").Value;
    }

    public class Intent
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's packaged assets: the Assets folder beside the built app.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    /// <summary>The app's packaged resources: the Resources folder beside the built app.</summary>
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        /// <summary>The id of resource Resources/TYPE/NAME.* of the app, or 0 when it has none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", defType);
            var names = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList() : new List<string>();
            var index = names.IndexOf(name);
            return index < 0 ? 0 : 0x7f030000 + index;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    /// <summary>Package data as the installed manifest (AndroidManifest.xml beside the app) gives it.</summary>
    public class PackageManager
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal XDocument Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var root = Manifest.Root;
            if (root.Attribute("package").Value != packageName)
                throw new ArgumentException("Package not installed: " + packageName);
            return new PackageInfo { VersionName = root.Attribute(AndroidNs + "versionName").Value };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }
}

namespace Android.Util
{
    /// <summary>A 1080x1920 phone at three pixels to the density-independent unit.</summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3;
    }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Application Application => (Application)global::Android.App.Application.Context;
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            OnDestroy();
        }

        // What Android itself calls: launching the activity, and answering a request it started.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

// Namespaces that MainActivity imports and uses nothing from.
namespace Android.Runtime { internal static class Imported { } }
namespace Android.Views { internal static class Imported { } }
namespace Android.Widget { internal static class Imported { } }
