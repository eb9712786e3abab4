/*
 * A Xamarin.Forms page shows a content item's HTML in a web view hosted by a WebViewPart, with
 * Back and Forward toolbar buttons. Binding a ContentHTML either loads its HTML, shows a
 * placeholder image when it has none, or, for in-app-purchase content seen by a free user, offers
 * to open an IAPPage. The Navigating handler intercepts marker links that load another content
 * item by id or add an auth query string to a url. Back falls back to reloading the last
 * marker-selected item once the web view has no history.
 */
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using MilaVan.Models;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MilaVan
{
    /// <summary>
    /// Detail Page to show Content
    /// </summary>
    public class DetailContentPage : ContentPage
    {
        const string msgPremium = "This is Premium Content, Press OK to see our subscription plans.";
        WebView wvContent;

        WebViewPart wvPart = new WebViewPart();
        HtmlWebViewSource htmlSourceTemp;
        /// <summary>
        /// Set once, in the constructor, from the subscription check. Nothing in this page
        /// refreshes it, so both premium prompts use that first value.
        /// </summary>
        bool _isFreeUser = true;
        /// <summary>
        /// Holds the IAPPage pushed from either premium prompt, so that binding new content can pop
        /// it again.
        /// </summary>
        private IAPPage _popupPage=null;

        /// <summary>
        /// Constructor
        /// </summary>
        public DetailContentPage()
        {
            wvContent = wvPart.wvContent;           

            var toolBack = new ToolbarItem
            {
                Text = "Back",
                Icon = "icoLeftArrowWhite.png",
            };
            // History comes first. When there is none, for example after SetHtmlContent replaced
            // the source, the last item picked by a marker link is reloaded. Zero means no item
            // has been picked.
            toolBack.Clicked += (sender, e) =>
            {
                if (wvContent.CanGoBack)
                {
                    wvContent.GoBack();
                }
                else if (lastContentIDLoaded>0)
                {                   
                    SetHtmlContent(lastContentIDLoaded);
                }
            };

            var toolForward = new ToolbarItem
            {
                Text = "Forward",
                Icon = "icoRightArrowWhite.png",
            };
            toolForward.Clicked += (sender, e) =>
            {
                if (wvContent.CanGoForward)
                {
                    wvContent.GoForward();
                }
            };

            this.ToolbarItems.Add(toolBack);
            this.ToolbarItems.Add(toolForward);

            this.Content = wvPart;

            _isFreeUser = !milaVanService.DefaultService.IsPremiumSubscription();

            #region WebView Navigating
            wvContent.Navigating += async (sender, e) =>
            {
                // The loading flag is set for every navigation. The Navigated event clears it, and a
                // cancelled navigation, which raises none, clears it where it is cancelled.
                wvPart.IsLoading = true;

                // Example: for a url ending "@IAP/42/x", Substring gives "@IAP/42/x" and
                // Split('/')[1] is "42". A url ending in "@IAP/" gives an empty segment and is
                // ignored. A segment that is not a number makes int.Parse throw.
                if (e.Url.Contains("@IAP/"))
                {
                    var markerIndex = e.Url.IndexOf("@IAP/");
                    var idSegment = e.Url.Substring(markerIndex).Split('/')[1];

                    if (!string.IsNullOrEmpty(idSegment))
                    {
                        var contentID = int.Parse(idSegment);

                        // Free users get a cancelled navigation and a prompt. Subscribers get the
                        // item's HTML loaded directly.
                        if (_isFreeUser)
                        {
                            e.Cancel = true;
                            wvPart.IsLoading = false;

                            if (await DisplayAlert("Premium Content", msgPremium, "OK", "Cancel") == true)
                            {
                                _popupPage = new IAPPage();

                                await this.Navigation.PushAsync(_popupPage);                     
                            }
                        }
                        else
                        {
                            lastContentIDLoaded = contentID;
                            SetHtmlContent(contentID);
                        }
                    }
                }
                else if (e.Url.Contains("@LINK/"))
                {
                    var markerIndex = e.Url.IndexOf("@LINK/");
                    var idSegment = e.Url.Substring(markerIndex).Split('/')[1];

                    if (!string.IsNullOrEmpty(idSegment))
                    {
                        var contentID = int.Parse(idSegment);

                        lastContentIDLoaded = contentID;
                        SetHtmlContent(contentID);
                    }
                }
                else if (e.Url.Contains("@AUTH@"))
                {
                    // The marker is replaced by the service's auth query string, and the web view
                    // is pointed at the resulting url.
                    var src = e.Url.Replace("@AUTH@", milaVanService.DefaultService.GetAuthQS());
                    RedirectHtmlSource(src);
                }
            }; 

            wvContent.Navigated += (sender, e) =>
            {
                wvPart.IsLoading = false;
            };
            #endregion
        }

        /// <summary>
        /// Only marker links set this, and the Back button reads it. It stays 0 until a link has
        /// been followed.
        /// </summary>
        int lastContentIDLoaded=0;

        /// <summary>
        /// Loads the HTML of a content item into the web view
        /// </summary>
        /// <param name="contentID"></param>
        void SetHtmlContent(int contentID)
        {
            // List Find returns null when no item has this id. In that case, or when the item has
            // no HTML, the web view keeps showing what it had.
            var content = milaVanService.DefaultService.Content.Find(c => c.MI_Content_ID == contentID);

            if (content != null && content.Content_HTML!=null)
            {
                wvContent.Source = htmlSourceTemp = new HtmlWebViewSource()
                {
                    Html = content.Content_HTML,
                };
            }
        }

        /// <summary>
        /// Navigates the web view to the given url
        /// </summary>
        /// <param name="url"></param>
        void RedirectHtmlSource(string url)
        {
            wvContent.Source = url;
        }

        /// <summary>
        /// On Binding
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            // Any purchase page left from an earlier prompt is popped before new content is shown.
            if (_popupPage != null && _popupPage.Navigation.NavigationStack.Count > 0)
            {
                await _popupPage.Navigation.PopAsync();

                _popupPage = null;
            }

            var htmlContent = (ContentHTML)this.BindingContext;
            var source = new HtmlWebViewSource();

            // This path returns early. The web view, the title and base.OnBindingContextChanged
            // are left untouched, whatever the user answers.
            if (htmlContent.Free_Or_InApp=="IAP" && _isFreeUser)
            {  
                var response = await DisplayAlert("Premium Content", msgPremium, "OK", "No Thanks");

                if (response==true)
                {
                    _popupPage = new IAPPage();

                    await this.Navigation.PushAsync(_popupPage);
                }

                return;
            }

            if (htmlContent.Content_HTML!=null)
            {
                source.Html = htmlContent.Content_HTML;
                wvContent.Source = source;
                // An earlier binding may have replaced Content with the placeholder layout, so the
                // web view is restored here.
                this.Content = wvPart;
            }
            else
            {
                // This error markup is never shown. The page shows the image layout below, and the
                // markup is only stored in htmlSourceTemp.
                source.Html = "<html><body><h1>Error</h1><p>Not HTML Content.</p></body></html>";

                this.Content = new StackLayout()
                {
                    Children =
                    {
                        new Image()
                        {
                            Source = "Empty-Content-BG.png",
                            Aspect= Aspect.AspectFill,
                         },
                     }
                };
            }

            htmlSourceTemp = source;
            
            this.Title = htmlContent.ContentDesc;

            base.OnBindingContextChanged();
        }

    }
}
