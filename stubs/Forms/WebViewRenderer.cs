// Stand-in for Xamarin.Forms' Android web view renderer: no browser engine here, so it keeps the
// history as Android's web view does and tells the WebView of each navigation, without drawing pages.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : IWebViewDelegate
    {
        public const string AssetBaseUrl = "file:///android_asset/";
        readonly WebView view;
        readonly List<(string Url, string Html)> history = new List<(string, string)>();
        int index = -1;
        int loads;

        public WebViewRenderer(WebView view)
        {
            this.view = view;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    view.Source?.Load(this);
            };
            Controller.GoBackRequested += (sender, e) => Go(-1);
            Controller.GoForwardRequested += (sender, e) => Go(1);
            view.Source?.Load(this);
        }

        IWebViewController Controller => view;

        /// <summary>The page shown: its address, and its HTML when it was loaded as HTML.</summary>
        public string Url => index < 0 ? null : history[index].Url;
        public string Html => index < 0 ? null : history[index].Html;

        public void LoadHtml(string html, string baseUrl) => Load(baseUrl ?? AssetBaseUrl, html);

        public void LoadUrl(string url) => Load(url, null);

        /// <summary>A link tapped in the page, resolved against the page's address.</summary>
        public void FollowLink(string href) => Load(new Uri(new Uri(Url ?? AssetBaseUrl), href).ToString(), null);

        void Load(string url, string html)
        {
            var load = ++loads;
            // A handler may cancel the navigation, or load something else in its place.
            if (html == null && (Cancelled(url, WebNavigationEvent.NewPage) || loads != load))
                return;
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add((url, html));
            index++;
            Finish(WebNavigationEvent.NewPage);
        }

        void Go(int step)
        {
            var target = index + step;
            if (target < 0 || target >= history.Count)
                return;
            var navigation = step < 0 ? WebNavigationEvent.Back : WebNavigationEvent.Forward;
            if (history[target].Html == null && Cancelled(history[target].Url, navigation))
                return;
            index = target;
            Finish(navigation);
        }

        bool Cancelled(string url, WebNavigationEvent navigation)
        {
            var args = new WebNavigatingEventArgs(navigation, new UrlWebViewSource { Url = url }, url);
            Controller.SendNavigating(args);
            return args.Cancel;
        }

        void Finish(WebNavigationEvent navigation)
        {
            Controller.CanGoBack = index > 0;
            Controller.CanGoForward = index < history.Count - 1;
            Controller.SendNavigated(new WebNavigatedEventArgs(navigation, new UrlWebViewSource { Url = Url }, Url, WebNavigationResult.Success));
        }
    }
}
