// Stand-in for Xamarin.Forms' Android platform: what its renderers would do for the pages on screen,
// without drawing them. The phone (stubs/Phone) reads what is on screen from here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        public Platform Platform { get; private set; }

        protected void LoadApplication(Application application)
        {
            Platform = new Platform(this, application);
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (Platform == null || !Platform.SendBackButtonPressed())
                base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            Platform?.Dispose();
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Lays out each page that comes on screen at the screen size, sends Appearing and Disappearing,
    /// keeps the modal stack for the application, shows alerts and keeps each web view's history.
    /// </summary>
    public class Platform : INavigation, IDisposable
    {
        readonly FormsAppCompatActivity activity;
        readonly Application application;
        readonly List<Page> modals = new List<Page>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        List<Page> shown = new List<Page>();

        public Dictionary<WebView, WebViewRenderer> WebViews { get; } = new Dictionary<WebView, WebViewRenderer>();

        public Platform(FormsAppCompatActivity activity, Application application)
        {
            this.activity = activity;
            this.application = application;
            application.NavigationProxy.Inner = this;
            // Alerts are only queued, whereas Xamarin.Forms on Android opens a dialog for each
            // one. Answer settles the oldest alert, and its result is true only when the caller
            // accepts an alert that has an accept button.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alerts.Add(args));
            MainLoop.Current.Ran += Update;
            Update();
        }

        public Page TopPage => modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
        public AlertArguments Alert => alerts.FirstOrDefault();

        public Size ScreenSize
        {
            get
            {
                var metrics = activity.Resources.DisplayMetrics;
                return new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            }
        }

        /// <summary>The page and the pages it holds on screen, outermost first.</summary>
        public static IEnumerable<Page> Expand(Page page)
        {
            if (page == null)
                yield break;
            yield return page;
            var inner = page is NavigationPage navigation ? new[] { Top(navigation) }
                : page is FlyoutPage flyout ? new[] { flyout.Flyout, flyout.Detail } : new Page[0];
            foreach (var child in inner.SelectMany(Expand))
                yield return child;
        }

        /// <summary>As Android's renderer shows it: the last page pushed, even while CurrentPage lags.</summary>
        public static Page Top(NavigationPage navigation) => navigation.Navigation.NavigationStack.LastOrDefault();

        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        void Update()
        {
            for (var pass = 0; pass < 5; pass++)
            {
                var now = Expand(TopPage).ToList();
                if (now.SequenceEqual(shown))
                    break;
                foreach (var page in shown.Except(now).Reverse())
                    page.SendDisappearing();
                shown = now;
                foreach (var page in now)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
                LayOut();
            }
            foreach (var webView in shown.SelectMany(Descendants).OfType<WebView>().Where(w => !WebViews.ContainsKey(w)).ToList())
                WebViews[webView] = new WebViewRenderer(webView);
        }

        void LayOut()
        {
            var size = ScreenSize;
            // Every page gets the whole screen, whereas Xamarin.Forms on Android lays out a page
            // inside a NavigationPage below its toolbar.
            foreach (var page in shown.Where(p => !(p is NavigationPage || p is FlyoutPage)))
                page.Layout(new Rectangle(0, 0, size.Width, size.Height));
        }

        public void Rotate()
        {
            var metrics = activity.Resources.DisplayMetrics;
            (metrics.WidthPixels, metrics.HeightPixels) = (metrics.HeightPixels, metrics.WidthPixels);
            LayOut();
        }

        public void Answer(bool accept)
        {
            var alert = alerts[0];
            alerts.RemoveAt(0);
            alert.SetResult(accept && alert.Accept != null);
        }

        public bool SendBackButtonPressed() => TopPage.SendBackButtonPressed();

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MainLoop.Current.Ran -= Update;
        }

        // The application's navigation for modal pages; page stacks belong to NavigationPage.
        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => new Page[0];

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// Ignores animated, whereas Xamarin.Forms on Android animates the modal in. Here the page
        /// only gets Appearing and layout when the next Update, run after a main-loop step, finds
        /// it on top.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>
        /// Also ignores animated, and the popped page gets Disappearing only on the next Update.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            return Task.FromResult(page);
        }

        static Exception NotGlobal() => new InvalidOperationException("Use a NavigationPage for page stacks.");
        public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
        public Task<Page> PopAsync() => throw NotGlobal();
        public Task<Page> PopAsync(bool animated) => throw NotGlobal();
        public Task PopToRootAsync() => throw NotGlobal();
        public Task PopToRootAsync(bool animated) => throw NotGlobal();
        public Task PushAsync(Page page) => throw NotGlobal();
        public Task PushAsync(Page page, bool animated) => throw NotGlobal();
        public void RemovePage(Page page) => throw NotGlobal();
    }
}
