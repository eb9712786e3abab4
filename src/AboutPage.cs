/*
 * Builds a modal page with the logo, the app version and the support address, both read from the
 * MilaVan statics, and a Close button that pops it off the modal stack.
 */
using Xamarin.Forms;

namespace MilaVan
{
    /// <summary>Shown modally from the main menu's ABOUT icon.</summary>
    public class AboutPage : ContentPage
    {
        public AboutPage()
        {
            Title = "About milaVan";
            var close = new Button { Text = "Close" };
            // PopModalAsync removes the top modal page, so Close closes this page only while it is
            // the one on top.
            close.Clicked += async (sender, e) => await Navigation.PopModalAsync();
            Content = new StackLayout
            {
                Padding = new Thickness(20, 40, 20, 20),
                Spacing = 10,
                Children =
                {
                    new Image { Source = "miSS_Logo_Medium.png" },
                    new Label { Text = string.Format("App Version: {0}", MilaVan.versionNumber) },
                    new Label { Text = string.Format("Support: {0}", MilaVan.supportEmailAddress) },
                    close
                }
            };
        }
    }
}
