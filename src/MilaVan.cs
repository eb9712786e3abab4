using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;

namespace MilaVan
{
    /// <summary>
    /// The application. Its statics are the app-wide values the pages read; MainActivity sets the
    /// screen size and version before creating it.
    /// </summary>
    public class MilaVan : Application
    {
        public static int ScreenWidth;
        public static int ScreenHeight;
        public static string versionNumber;
        public static string supportEmailAddress = "support@milavan.example";
        public static string webURL_miSS = "http://www.milavan.example";
        public static DBHandler MiDb;
        public static MobileServiceClient Client;

        public MilaVan()
        {
            // The login page reads the stored user as it is built, so the database and the client
            // come first.
            MiDb = DependencyService.Get<DBHandler>(DependencyFetchTarget.NewInstance);
            Client = new MobileServiceClient("https://milavan.azurewebsites.example");
            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
