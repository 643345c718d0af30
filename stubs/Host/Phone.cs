// Stand-in for the phone platform: starts the app, shows the page on show as text and passes on taps and typing.
using System.Text;
using CleaningManager;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host;

public static class Phone
{
    public static MainLoop Loop;
    public static readonly List<string> Alerts = new();
    static readonly object alertSubscriber = new();

    /// <summary>Sets the platform up on this thread and loads the app, its Properties kept in propertiesPath.</summary>
    public static void Start(string propertiesPath)
    {
        Loop = new MainLoop();
        Alerts.Clear();
        SynchronizationContext.SetSynchronizationContext(Loop);
        // Unlike a device, these services always report Android as Device.RuntimePlatform, measure
        // every control as 100 by 20, and give a ticker that never fires, so animations do not
        // run.
        Device.PlatformServices = new Platform();
        DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
        DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
        PropertiesFile.Path = propertiesPath;
        MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, "Xamarin.SendAlert");
        MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, "Xamarin.SendAlert", (page, alert) =>
        {
            string button = alert.Accept ?? alert.Cancel;
            Alerts.Add(alert.Title + ": " + alert.Message);
            Console.WriteLine($"ALERT {alert.Title}: {alert.Message} [{button}]");
            // On a device the alert waits for the user to press a button. Here every alert is
            // answered at once, with the accept button where there is one, and is only recorded.
            alert.SetResult(alert.Accept != null);
        });
        var app = new App();
        // A page on show is on the platform, so its alerts go out.
        Enable(app.MainPage);
        app.DescendantAdded += (s, e) => Enable(e.Element);
        Loop.RunUntilIdle();
    }

    static void Enable(Element element)
    {
        if (element is Page page)
            page.IsPlatformEnabled = true;
        foreach (Element child in ((IElementController)element).LogicalChildren)
            Enable(child);
    }

    public static TabbedPage Tabs => (TabbedPage)Application.Current.MainPage;

    /// <summary>The page on show: the current tab's top page.</summary>
    public static Page Current => ((NavigationPage)Tabs.CurrentPage).CurrentPage;

    // Each command starts with the touch hook and ends when the app is idle again.
    static void Act(Action action)
    {
        SynchronizationContext.SetSynchronizationContext(Loop);
        CleaningManager.App.ip.ActivityOccurred();
        action();
        Loop.RunUntilIdle();
    }

    public static void Tab(string title) => Act(() => Tabs.CurrentPage = Tabs.Children.FirstOrDefault(p => p.Title == title) ?? Tabs.CurrentPage);

    public static void Tap(View view) => Act(() =>
    {
        if (view is Button button)
            ((IButtonController)button).SendClicked();
        else
            view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()?.SendTapped(view);
    });

    public static void Type(Entry entry, string text) => Act(() => entry.Text = text);

    public static void Pick(Picker picker, string item) => Act(() => picker.SelectedIndex = picker.Items.IndexOf(item));

    public static void Date(DatePicker picker, DateTime date) => Act(() => picker.Date = date);

    /// <summary>The controls of the page on show, in the numbering that Show prints.</summary>
    public static List<View> Controls()
    {
        var controls = new List<View>();
        Show(Current, new StringBuilder(), controls);
        return controls;
    }

    public static string Show()
    {
        var text = new StringBuilder(string.Join(" ", Tabs.Children.Select(p => p == Tabs.CurrentPage ? $"[{p.Title}]" : p.Title)));
        text.AppendLine(" : " + Current.GetType().Name);
        Show(Current, text, new List<View>());
        return text.ToString();
    }

    static void Show(Element element, StringBuilder text, List<View> controls)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        string line = element switch
        {
            Button b => $"[{b.Text}]{(b.IsEnabled ? "" : " (disabled)")} {b.BackgroundColor.ToHex()}",
            Entry e => $"entry: {e.Text}",
            Picker p => "picker: " + string.Join(" | ", p.Items.Select((item, i) => i == p.SelectedIndex ? $"<{item}>" : item)),
            DatePicker d => $"date: {d.Date:yyyy-MM-dd}",
            Image i => "image: " + (i.Source is FileImageSource file ? file.File : i.Source == null ? "none" : "stream") + Tapped(i),
            // White on white, say, shows nothing.
            Label l when l.TextColor == l.BackgroundColor && l.TextColor != Color.Default => null,
            Label l when l.FormattedText != null => string.Join("\n", l.FormattedText.Spans.Select(s =>
                s.FontAttributes == FontAttributes.Bold ? $"*{s.Text.Trim()}*" : s.Text.Trim())),
            Label l => string.IsNullOrEmpty(l.Text) ? null : l.Text + Tapped(l),
            _ => null,
        };
        if (line != null)
        {
            if (element is View view && (line.EndsWith("(tap)") || !(element is Label)))
            {
                controls.Add(view);
                line = $"#{controls.Count} {line}";
            }
            text.AppendLine(line);
        }
        foreach (Element child in ((IElementController)element).LogicalChildren)
            Show(child, text, controls);
    }

    static string Tapped(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
}
