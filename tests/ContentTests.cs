/*
 * Checks what the app shows once past the login page: the splash sync, the menu grid and its
 * rotation, search, the category tree, and content pages with their links and history. Buttons on
 * the splash are clicked directly through the top page's controls to test a tap made during the
 * sync. Stack reads the app's navigation page so tests can check which pages it holds.
 */
using System.Linq;
using Android.OS;
using Helpers;
using MilaVan;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

public class ContentTests
{
    /// <summary>
    /// The app's main page is taken to be a navigation page, and every test casts it the same way.
    /// </summary>
    static NavigationPage Stack => (NavigationPage)Application.Current.MainPage;

    [Fact]
    public void SplashSyncsThenOpensTheMenu()
    {
        var person = new Person();
        Assert.Contains("First Aid", person.Tap("[Skip Authentication]"));
        Assert.Equal(new[] { "First Aid", "Van Care", "Travel Guides", "Premium Routes", "Sync Content", "About" },
            milaVanService.DefaultService.Items.Select(m => m.MenuDesc));
        // Besides the six menu entries, the sync loads eight categories.
        Assert.Equal(8, milaVanService.DefaultService.Categories.Count);
    }

    [Fact]
    public void SkipOnTheSplashOpensTheMenuOnce()
    {
        var person = new Person();
        // Finds the one button with exactly this text on the top page and raises its click as the
        // platform would; Single fails the test if there are none or several.
        void Click(string text) => ((IButtonController)Platform.Descendants(Platform.Top(Stack)).OfType<Button>().Single(b => b.Text == text)).SendClicked();
        // Skip is tapped as soon as the splash is on screen, while it syncs.
        person.Phone.Run(() =>
        {
            Click("Skip Authentication");
            // Posting to the main loop makes Skip run after the Skip Authentication click has
            // shown the splash, while its sync is still going.
            MainLoop.Current.Post(() => Click("Skip"));
        });
        Assert.Contains("milaVan Main Menu", person.Look());
        // Skip and the end of the sync must not both open the menu: only one menu page may be on
        // the stack.
        Assert.Single(Stack.Navigation.NavigationStack.OfType<MainMenuPage>());
    }

    [Fact]
    public void MenuGridTurnsWithThePhoneSyncsAndOpensAbout()
    {
        var person = new Person();
        person.Tap("[Skip Authentication]");
        Assert.Contains("row 2 of 3 columns", person.Screen);
        // No menu icon is bundled with the app, so each one comes from the server.
        Assert.Contains("image http://www.milavan.example/App/Images/MainMenu/menu-about.png", person.Screen);
        // Turning the phone widens the grid from three columns to four, so the About icon moves
        // within row 2.
        Assert.Contains("row 2 of 4 columns", person.Do("rotate"));
        Assert.Contains("App Version: 1.0", person.Tap("menu-about.png"));
        Assert.Contains("Support: support@milavan.example", person.Screen);
        Assert.Contains("milaVan Main Menu", person.Tap("[Close]"));
        var menu = Platform.Top(Stack);
        Assert.Contains("milaVan Main Menu", person.Tap("menu-sync.png"));
        // Sync builds a new menu page in place of the old one, so the stack still holds two pages.
        Assert.NotSame(menu, Platform.Top(Stack));
        Assert.Equal(2, Stack.Navigation.NavigationStack.Count);
    }

    [Fact]
    public void SearchMatchesMenuCategoryOrContent()
    {
        var person = new Person();
        person.Tap("[Skip Authentication]");
        // Lists which of the four content menus the current screen shows.
        string[] Menus() => new[] { "First Aid", "Van Care", "Travel Guides", "Premium Routes" }.Where(person.Screen.Contains).ToArray();
        person.Type("Search Content", "TRAVEL");
        // Search ignores case: TRAVEL matches Travel Guides.
        Assert.Equal(new[] { "Travel Guides" }, Menus());
        person.Type("Search Content", "burn");
        // A term found in a category name or in content keeps the menu that holds it, here burn
        // under First Aid and radiator under Van Care.
        Assert.Equal(new[] { "First Aid" }, Menus());
        person.Type("Search Content", "radiator");
        Assert.Equal(new[] { "Van Care" }, Menus());
        // The last search text is kept in Settings.
        Assert.Equal("radiator", Settings.SearchText);
        person.Type("Search Content", "zzz");
        Assert.Empty(Menus());
        person.Type("Search Content", "");
        // An empty search shows all four menus again.
        Assert.Equal(4, Menus().Length);
    }

    [Fact]
    public void CategoriesListChildrenThenShowContent()
    {
        var person = new Person();
        person.Tap("[Skip Authentication]");
        person.Tap("menu-firstaid.png");
        Assert.Contains("> Injuries", person.Screen);
        // A category lists only its direct children, so Burns appears only after Injuries is
        // opened.
        Assert.DoesNotContain("> Burns", person.Screen);
        Assert.Contains("> Cuts and Scrapes", person.Tap("> Injuries"));
        Assert.Contains("== Treating Burns ==", person.Tap("> Burns"));
        Assert.Contains("Cool the burn under running water", person.Screen);
        person.Do("back");
        person.Tap("menu-vancare.png");
        // A category with no content shows the empty-content background image.
        Assert.Contains("image Empty-Content-BG.png", person.Tap("> Tyres"));
    }

    [Fact]
    public void ContentFollowsItsLinksAndGoesBackAndForward()
    {
        var person = new Person();
        var email = Person.NewEmail();
        person.SignUp(email);
        person.Tap("menu-firstaid.png");
        person.Tap("> Emergency Contacts");
        var token = MilaVan.MilaVan.MiDb.GetItems().Single().mobileServiceAuthenticationToken;
        // The contacts link carries the user id, with the at sign percent-encoded, and the stored
        // auth token.
        Assert.Contains($"web page http://www.milavan.example/contacts?userId={email.Replace("@", "%40")}&token={token}", person.Tap("link My saved contacts"));
        person.Do("back");

        person.Tap("menu-firstaid.png");
        person.Tap("> Injuries");
        person.Tap("> Burns");
        Assert.Contains("Clean the wound", person.Tap("link Cuts and Scrapes"));
        // Back and Forward walk the pages visited through links on this content page.
        Assert.Contains("Cool the burn", person.Tap("[Back]"));
        Assert.Contains("Clean the wound", person.Tap("[Forward]"));
        Assert.Contains("Cool the burn", person.Tap("link Treating Burns"));
        // A link to premium content hits the same gate as the menu, and ok on it opens the plans.
        Assert.Contains("This is Premium Content", person.Tap("link Mountain Passes"));
        Assert.Contains("== Subscription Plans ==", person.Do("ok"));
    }
}
