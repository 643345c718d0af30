/*
 * xUnit tests that drive the app's pages through the simulated Phone from AppTest, tapping and
 * typing into controls found by name. Each fact then checks the page shown, the last alert (read
 * as "Title: Message"), the values in Kept and rows read back with Query. Some tests call
 * StopServer part-way through, so the same pages can be checked against a live server and against
 * an unreachable one. Most flows log in, open Sites and run Synchronise through the helpers before
 * the step under test.
 */
using CleaningManager.Views;
using Host;
using Xamarin.Forms;
using Xunit;

namespace CleaningManager.Tests;

public class JobTests : AppTest
{
    [Fact]
    public void StartShowsHomeAndAboutInTheCompanysNameAndColour()
    {
        // The tab bar holds Home then About, in that order.
        Assert.Equal(new[] { "Home", "About" }, Phone.Tabs.Children.Select(p => p.Title));
        Assert.IsType<home>(Phone.Current);
        Assert.Equal("Northwind Services", Find<Label>("lblCompany").Text);
        Assert.Equal(Color.FromHex("#930909"), Find<Button>("btnLogin").BackgroundColor);
    }

    [Fact]
    public void SettingsKeepTheServerOnlyWithTheRightPin()
    {
        Phone.Tab("About");
        Tap("btnSetting");
        // A PIN of "9999" is rejected, so the server typed next must not reach Kept.
        Phone.Type(Find<Entry>("tbPIN"), "9999");
        Phone.Type(Find<Entry>("tbServer"), "http://127.0.0.1:5000");
        Tap("btnSave");
        Assert.Equal("Settings: Incorrect PIN", Alert);
        Assert.False(Kept.ContainsKey("Server"));

        // With an empty PIN the same save goes through, returns to the About page and keeps the
        // server address.
        Phone.Type(Find<Entry>("tbPIN"), "");
        Tap("btnSave");
        Assert.IsType<AboutPage>(Phone.Current);
        Assert.Equal("http://127.0.0.1:5000", Kept["Server"]);
    }

    [Fact]
    public void ImportRebrandsAboutAndHome()
    {
        Phone.Tab("About");
        Tap("btnImport");
        Tap("btnImport");
        // The alert is read only after the second Import tap.
        Assert.Equal("Import: Company settings imported", Alert);
        // The imported company settings also bring a PIN, kept under "PIN".
        Assert.Equal("1234", Kept["PIN"]);
        Tap("btnBack");
        Assert.Equal("Bright Clean Ltd", Find<Label>("lblCompany").Text);
        // After import the logo is a stream image, where the default logo on About is a file
        // image.
        Assert.IsType<StreamImageSource>(Find<Image>("img").Source);
        Phone.Tab("Home");
        // The imported colour reaches the Home page's login button as well as the About page.
        Assert.Equal(Color.FromHex("#1E6BB8"), Find<Button>("btnLogin").BackgroundColor);
    }

    [Fact]
    public void AboutShowsVersionDefaultLogoAndOpensTheWebAddress()
    {
        Phone.Tab("About");
        Assert.Equal("Version 1.0", Find<Label>("lblVer").Text);
        Assert.Equal("SytaVan_transp160x80.png", ((FileImageSource)Find<Image>("img").Source).File);
        // Console output is captured so the open request for the web address can be checked; the
        // original writer is put back before asserting.
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        Phone.Tap(Phone.Controls().OfType<Label>().Single());
        Console.SetOut(console);
        Assert.Contains("open http://www.vendor.example/", output.ToString());
    }

    [Fact]
    public void LoginRefusesAnUnknownUserAndOpensMainForAKnownOne()
    {
        Login("Nobody", false);
        Assert.Equal("Login: Unknown user", Alert);
        Assert.IsType<login>(Phone.Current);
        // The name is matched whatever its case, and the user is stored in proper case: "anna
        // SMITH" becomes "Anna Smith".
        Phone.Type(Find<Entry>("tbName"), "anna SMITH");
        Tap("btnLogin");
        Assert.IsType<main>(Phone.Current);
        Assert.Equal("Anna Smith", App.mp.m_szLastUser);
    }

    [Fact]
    public void SynchroniseKeepsTheSevenReplies()
    {
        Tap("btnSynchronise");
        Assert.Equal("Synchronisation: Synchronisation Complete", Alert);
        // Six of the seven kept replies are checked here: TGetVersion must end in "1.0" and the
        // other five in ";;;".
        foreach (string table in new[] { "TGetVersion", "TW8NFCUsersByName", "TCMSiteData", "TCMFullNotes", "TCMFullData", "TCMInspections" })
            Assert.EndsWith(table == "TGetVersion" ? "1.0" : ";;;", (string)Kept[table]);
        // The seventh reply, the filled inspection items, starts as "<ITEMS" markup.
        Assert.StartsWith("<ITEMS", (string)Kept["TCMInspectionItemsFilled"]);
    }

    [Fact]
    public void OfflineLoginAndSitesReadWhatSynchroniseKept()
    {
        Tap("btnSynchronise");
        // Once the server is stopped, the login and the site list can come only from the replies
        // that synchronise kept.
        StopServer();
        Login("ben jones", true);
        Assert.IsType<main>(Phone.Current);
        // A red lblOffline marks the offline session.
        Assert.Equal(Color.Red, Find<Label>("lblOffline").BackgroundColor);
        Tap("btnSites");
        Assert.Equal(3, Find<Picker>("cbClients").Items.Count);
        Assert.Contains("CL-01", string.Concat(Find<Label>("lblNotes").FormattedText.Spans.Select(s => s.Text)));
        Assert.False(Find<Button>("btnReports").IsVisible);
    }

    [Fact]
    public void SitesShowDataAndNotesAndChooseTheLastSiteAgainWithoutKeepingOnline()
    {
        Tap("btnSynchronise");
        OpenSites(false);
        Picker sites = Find<Picker>("cbClients");
        Assert.Equal(new[] { "City Library", "Harbour Offices", "Northgate School" }, sites.Items);
        Phone.Pick(sites, "Harbour Offices");
        IList<Span> data = Find<Label>("lblNotes").FormattedText.Spans;
        // Field names are bold spans and their values are plain spans in the same label.
        Assert.Contains(data, s => s.Text.StartsWith("Client ID") && s.FontAttributes == FontAttributes.Bold);
        Assert.Contains(data, s => s.Text.StartsWith("HO-07") && s.FontAttributes == FontAttributes.None);
        Assert.Contains("Alarm code", string.Concat(Find<Label>("lblFullNotes").FormattedText.Spans.Select(s => s.Text)));
        // After the pick, the kept full data holds the entry "103:::".
        Assert.Contains("103:::", (string)Kept["TCMFullData"]);

        // Leaving and reopening Sites keeps the chosen site selected and makes Reports visible.
        Tap("btnBack");
        Tap("btnSites");
        Assert.Equal("Harbour Offices", Find<Picker>("cbClients").SelectedItem);
        Assert.True(Find<Button>("btnReports").IsVisible);
    }

    [Fact]
    public void SiteSearchFindsMovesSelectsAndBackLeavesTheSite()
    {
        OpenSites(false);
        // The single tap image on the Sites page opens the site search.
        Phone.Tap(Phone.Controls().OfType<TapImageC>().Single());
        // Typing "NORTH" finds Northgate School whatever the case.
        Phone.Type(Find<Entry>("tbID"), "NORTH");
        Assert.Equal("Northgate School", Find<Picker>("cbPick").SelectedItem);
        // Up moves one place back in the list: from Northgate School to Harbour Offices.
        Tap("btnUp");
        Assert.Equal("Harbour Offices", Find<Picker>("cbPick").SelectedItem);
        // Back drops the search result, and the site stays at the first entry, City Library.
        Tap("btnBack");
        Assert.Equal("City Library", Find<Picker>("cbClients").SelectedItem);

        Phone.Tap(Phone.Controls().OfType<TapImageC>().Single());
        // A new search starts at City Library, so Down moves to Harbour Offices and Select applies
        // it.
        Tap("btnDown");
        Tap("btnSelect");
        Assert.Equal("Harbour Offices", Find<Picker>("cbClients").SelectedItem);
    }

    [Fact]
    public void InspectionShowsTheChosenInspectionsItems()
    {
        OpenSites(false);
        Tap("btnInspections");
        Picker inspections = Find<Picker>("cbInspections");
        Assert.Equal(new[] { "Washrooms", "Offices" }, inspections.Items);
        Phone.Pick(inspections, "Offices");
        // Each item is a Grid with its label in child 0 and its input in child 1: a Picker for
        // graded items and an Entry for "Notes".
        Assert.Equal(new[] { "Desks", "Bins emptied", "Notes" }, Items().Select(g => ((Label)g.Children[0]).Text));
        Assert.Equal(new[] { "Good", "Poor" }, ((Picker)Items()[0].Children[1]).Items);
        Assert.IsType<Entry>(Items()[2].Children[1]);

        // The chosen inspection is remembered when the page is opened again.
        Tap("btnBack");
        Tap("btnInspections");
        Assert.Equal("Offices", Find<Picker>("cbInspections").SelectedItem);
    }

    [Fact]
    public void SaveOnlineStoresTheAnswersAndReloadsThem()
    {
        OpenSites(false);
        Tap("btnInspections");
        Phone.Pick((Picker)Items()[0].Children[1], "Poor");
        Phone.Type((Entry)Items()[2].Children[1], "no soap");
        // The answers are saved, then read back from the server into the same controls.
        Tap("btnSave");
        Assert.Equal("Inspection: Inspection successfully downloaded", Alert);
        Assert.Equal("Poor", ((Picker)Items()[0].Children[1]).SelectedItem);
        Assert.Equal("no soap", ((Entry)Items()[2].Children[1]).Text);
        // The last-inspection label ends with the user who saved it.
        Assert.EndsWith(" - Anna Smith", Find<Label>("lblLast").Text);

        // With no inspection list, Save does nothing.
        Tap("btnBack");
        // With the server stopped, the alert checked below reads as a communications problem.
        StopServer();
        Tap("btnInspections");
        Tap("btnSave");
        Assert.Equal("Communications Problem: Server not found", Alert);
    }

    [Fact]
    public void SaveOfflineQueuesTheRequest()
    {
        Tap("btnSynchronise");
        StopServer();
        SaveInspection(true, "Fair");
        Assert.Equal("Inspection: Off-line Inspection Saved", Alert);
        // Offline, the save request is queued in Kept as one string that starts
        // "CMInspectionSave?" and ends "%%%".
        Assert.StartsWith("CMInspectionSave?", (string)Kept["SaveInspection"]);
        Assert.EndsWith("%%%", (string)Kept["SaveInspection"]);
    }

    [Fact]
    public void SendOfflineDataUploadsTheQueueThenHasNothingToUpload()
    {
        Tap("btnSynchronise");
        SaveInspection(true, "Fair");
        Tap("btnBack");
        Tap("btnBack");
        Tap("btnLogOut");
        // Sending the queued data from the logged-out page uploads the saved answer; the RESULTS
        // query then finds "Fair" for Floors.
        Tap("btnSendOfflineData");
        Assert.Equal("Inspection: Inspections successfully downloaded", Alert);
        Assert.Equal(new[] { "Fair" }, Query("select Result from RESULTS where Description = 'Floors'"));
        // A second send finds nothing, so a successful upload clears the queue.
        Tap("btnSendOfflineData");
        Assert.Equal("Upload: There is no data to upload", Alert);
    }

    [Fact]
    public void AFailedOfflineUploadGoesBackOnTheQueue()
    {
        Tap("btnSynchronise");
        SaveInspection(true, "Fair");
        string queued = (string)Kept["SaveInspection"];
        Tap("btnBack");
        Tap("btnBack");
        Tap("btnLogOut");
        StopServer();
        Tap("btnSendOfflineData");
        // A failed upload puts back exactly the string that was queued.
        Assert.Equal(queued, Kept["SaveInspection"]);
    }

    [Fact]
    public void ReportShowsTheSavedResults()
    {
        SaveInspection(false, "Poor");
        Tap("btnBack");
        Tap("btnReports");
        Tap("btnCreate");
        // One reply table gives one Grid; its labels are read in order, and the first five are the
        // header row.
        var cells = Find<StackLayout>("mainPanel").Children.Cast<Grid>().Single().Children.Cast<Label>().Select(l => l.Text).ToList();
        Assert.Equal(new[] { "Date", "Inspection", "Staff", "Item", "Result" }, cells.Take(5));
        Assert.Contains("Poor", cells);

        // Each table of a reply gets its own columns and starts at the first row.
        ((reports)Phone.Current).HandleReturn("<body><table><tr><td>a</td></tr></table><table><tr><td>b</td><td>c</td></tr></table></body>");
        Grid second = Find<StackLayout>("mainPanel").Children.Cast<Grid>().Last();
        Assert.Equal(2, second.ColumnDefinitions.Count);
        Assert.Equal(0, Grid.GetRow(second.Children[0]));
    }

    [Fact]
    public void EmailQueuesTheReportForEachRecipientWithAnAddress()
    {
        SaveInspection(false, "Poor");
        Tap("btnBack");
        Tap("btnReports");
        Tap("btnCreateEmail");
        Assert.Equal("email: email queued to send", Alert);
        // Each recipient with an address gets its own queued email; the query sorts them so the
        // order is fixed.
        Assert.Equal(new[] { "manager@example.com", "office@example.com" }, Query("select EmailQueueTo from TEMPLATE_60119 order by 1"));
        Assert.All(Query("select EmailQueueBody from TEMPLATE_60119"), body => Assert.Contains("<td>Poor</td>", body));
    }

    [Fact]
    public void ServerDownIsACommunicationsProblem()
    {
        Login("Anna Smith", false);
        StopServer();
        Tap("btnSites");
        Assert.Equal("Communications Problem: Server not found", Alert);
        // The failed load leaves the client list empty and Inspections disabled.
        Assert.Empty(Find<Picker>("cbClients").Items);
        Assert.False(Find<Button>("btnInspections").IsEnabled);
    }

    [Fact]
    public void LogOutGoesBackToHome()
    {
        Login("Anna Smith", false);
        Tap("btnLogOut");
        Assert.IsType<home>(Phone.Current);
    }
}
