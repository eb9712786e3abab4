/*
 * Android launcher activity that stores half the screen pixel size and the app version in static
 * fields on MilaVan, registers crash and metrics reporting, starts Xamarin.Forms, then sets up the
 * in-app purchase manager before loading the app. Activity results are passed on to that manager,
 * which is disconnected when the activity is destroyed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.Settings;
using Xamarin.InAppBilling.Utilities;
using Android.Util;
using Xamarin.InAppBilling;

namespace MilaVan.Droid
{
    [Activity(Label = "MilaVan", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        private InAppPurchaseManager _appPurchaseManager;

        string hockeyAppId = "YOUR_HOCKEYAPP_APP_ID";
        protected override void OnCreate(Bundle bundle)
        {
            MilaVan.ScreenWidth = Resources.DisplayMetrics.WidthPixels;
            MilaVan.ScreenHeight = Resources.DisplayMetrics.HeightPixels;
            // Both sizes are halved with integer division, so a 1080x1920 display is stored as
            // 540x960.
            MilaVan.ScreenWidth /= 2;
            MilaVan.ScreenHeight /= 2;
            MilaVan.versionNumber = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;

            // These layout resources are set before base.OnCreate so the Forms activity has them
            // when it builds its views.
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;

            base.OnCreate(bundle);
            CrashManager.Register(this, hockeyAppId);
            MetricsManager.Register(Application, hockeyAppId);

            Xamarin.Forms.Forms.Init(this, bundle);
            // Forms.Init must run first for DependencyService to resolve, and the cast throws if
            // the registered implementation is not InAppPurchaseManager.
            _appPurchaseManager = (InAppPurchaseManager)DependencyService.Get<IInAppPurchaseManager>();
            _appPurchaseManager.Setup(this);

            LoadApplication(new MilaVan());
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (_appPurchaseManager != null)
            {
                _appPurchaseManager.HandleActivityResult(requestCode, resultCode, data);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }
        protected override void OnDestroy()
        {
            if (_appPurchaseManager != null)
            {
                _appPurchaseManager.Disconnect();
            }
            base.OnDestroy();
        }
    }
}
