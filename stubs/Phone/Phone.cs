// Stand-in for the phone a person holds: it does Android's part (launches the activity that the app
// names as its main launcher, the back button, rotation, ending the activity) and shows the screen as
// text with each visible element numbered. Tests drive the app through it as a person would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

public class Phone
{
    const string Help = "commands: tap N, type N TEXT, back, rotate, ok, cancel, quit";
    readonly MainLoop loop;
    readonly List<(Action Tap, Action<string> Type)> elements = new List<(Action, Action<string>)>();

    /// <summary>Starts the app with its storage (the home folder it sees) in the given folder.</summary>
    public Phone(string storage)
    {
        // The app's files folder (Environment.SpecialFolder.Personal) lies in its storage, as on Android.
        Environment.SetEnvironmentVariable("HOME", storage);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        loop = MainLoop.Start();
        // Single throws when no type, or more than one type, is marked MainLauncher, whereas
        // Android gives each such activity its own launcher entry.
        var launcher = Assembly.Load("MilaVan").GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Activity = (Activity)Activator.CreateInstance(launcher);
        Run(() => Activity.PerformCreate(null));
    }

    public Activity Activity { get; }
    public Platform Platform => ((FormsAppCompatActivity)Activity).Platform;
    public bool Closed => Activity.IsFinishing;

    /// <summary>Runs the action on the main thread and waits until the app is idle.</summary>
    public void Run(Action action) => loop.Run(action, () => Platform?.Alert != null);

    public string Command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verb = words.FirstOrDefault() ?? "";
        var index = words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= elements.Count ? n - 1 : -1;
        if (Closed)
            return "The app is closed.";
        if (Platform.Alert != null && verb != "ok" && verb != "cancel" && verb != "quit")
            return "An alert is open: ok or cancel.";
        switch (verb)
        {
            case "tap" when index >= 0 && elements[index].Tap != null:
                Run(elements[index].Tap);
                break;
            case "type" when index >= 0 && elements[index].Type != null:
                Run(() => elements[index].Type(words.Length > 2 ? words[2] : ""));
                break;
            case "back":
                Run(Activity.OnBackPressed);
                break;
            case "rotate":
                Run(Platform.Rotate);
                break;
            case "ok":
            case "cancel":
                if (Platform.Alert == null)
                    return "No alert is open.";
                Run(() => Platform.Answer(verb == "ok"));
                break;
            case "quit":
                Run(Activity.Finish);
                break;
            default:
                return verb == "tap" || verb == "type" ? $"Nothing to {verb} at that number." : Help;
        }
        return Screen();
    }

    public string Screen()
    {
        elements.Clear();
        if (Closed)
            return "The app is closed.";
        var screen = new StringBuilder();
        var page = Shown(Platform.TopPage);
        screen.AppendLine("== " + (page.Title ?? page.GetType().Name) + " ==");
        foreach (var item in page.ToolbarItems)
            Add(screen, "[" + item.Text + "] (toolbar)", ((IMenuItemController)item).Activate);
        if (page.Parent is NavigationPage detail && detail.RootPage == page && detail.Parent is FlyoutPage flyout)
            Add(screen, "[" + flyout.Flyout.Title + "] (toolbar)", () => flyout.IsPresented = true);
        Show(screen, page);
        var services = (AndroidPlatformServices)Device.PlatformServices;
        foreach (var uri in services.OpenedUris)
            screen.AppendLine("Would open: " + uri);
        services.OpenedUris.Clear();
        var alert = Platform.Alert;
        if (alert != null)
            screen.AppendLine($"ALERT {alert.Title}: {alert.Message} " + (alert.Accept == null ? $"[{alert.Cancel}] ok" : $"[{alert.Accept}] ok / [{alert.Cancel}] cancel"));
        return screen.ToString();
    }

    static Page Shown(Page page) =>
        page is NavigationPage navigation ? Shown(Platform.Top(navigation))
        : page is FlyoutPage flyout ? Shown(flyout.IsPresented ? flyout.Flyout : flyout.Detail) : page;

    void Add(StringBuilder screen, string text, Action tap = null, Action<string> type = null)
    {
        elements.Add((tap, type));
        screen.AppendLine($"{elements.Count,3}. {text}");
    }

    void Show(StringBuilder screen, Element element)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        switch (element)
        {
            case Label label when !string.IsNullOrEmpty(label.Text):
                Add(screen, label.Text);
                break;
            case Entry entry:
                Add(screen, $"{entry.Placeholder}: " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text), type: text => entry.Text = text);
                break;
            case SearchBar search:
                Add(screen, $"{search.Placeholder}: {search.Text}", type: text => search.Text = text);
                break;
            case Button button:
                Add(screen, $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"), () => ((IButtonController)button).SendClicked());
                break;
            case Image image when image.Source != null:
                var taps = image.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                Add(screen, "image " + ((image.Source as FileImageSource)?.File ?? (image.Source as UriImageSource)?.Uri.ToString()),
                    taps.Count == 0 ? null : () => taps.ForEach(tap => tap.SendTapped(image)));
                break;
            case ActivityIndicator indicator when indicator.IsRunning:
                Add(screen, "(loading...)");
                break;
            case ListView list:
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var row = 0; row < cells.Count; row++)
                {
                    var cell = cells[row];
                    var texts = cell is ViewCell view ? Platform.Descendants(view.View).OfType<Label>().Select(l => l.Text) : new[] { cell.BindingContext?.ToString() };
                    var index = row;
                    Add(screen, "> " + string.Join(" ", texts), () => list.NotifyRowTapped(index, cell));
                }
                return;
            case WebView web when Platform.WebViews.TryGetValue(web, out var renderer) && renderer.Url != null:
                if (renderer.Html == null)
                {
                    Add(screen, "web page " + renderer.Url);
                    return;
                }
                Add(screen, Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(renderer.Html, "<[^>]*>", " ")), @"\s+", " ").Trim());
                foreach (Match link in Regex.Matches(renderer.Html, "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline))
                {
                    var href = WebUtility.HtmlDecode(link.Groups[1].Value);
                    Add(screen, $"link {WebUtility.HtmlDecode(link.Groups[2].Value)} ({href})", () => renderer.FollowLink(href));
                }
                return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren)
        {
            if (element is Grid grid && grid.Children.Any(c => Grid.GetColumn(c) > 0) && Grid.GetColumn(child) == 0)
                screen.AppendLine($"     -- row {Grid.GetRow(child) + 1} of {grid.Children.Max(Grid.GetColumn) + 1} columns --");
            Show(screen, child);
        }
    }
}
