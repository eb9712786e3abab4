/*
 * Puts a web view that fills the space and a centred activity indicator in the same grid cell, so
 * the indicator draws over the page. IsLoading only shows or hides the spinner, which is always
 * running.
 */
using Xamarin.Forms;

namespace MilaVan
{
    /// <summary>The content's web view, with a loading indicator over it while IsLoading.</summary>
    public class WebViewPart : ContentView
    {
        readonly ActivityIndicator loading = new ActivityIndicator { IsRunning = true, IsVisible = false, VerticalOptions = LayoutOptions.Center };

        public WebViewPart()
        {
            wvContent = new WebView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            Content = new Grid { Children = { wvContent, loading } };
        }

        public WebView wvContent { get; }

        public bool IsLoading
        {
            get { return loading.IsVisible; }
            set { loading.IsVisible = value; }
        }
    }
}
