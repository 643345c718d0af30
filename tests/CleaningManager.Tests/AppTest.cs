using CleaningManager;
using Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CleaningManager.Tests;

/// <summary>
/// Each test: a fresh office server stand-in on a free loopback port, and App started in the host's platform
/// with fresh Properties, pointed at that server.
/// </summary>
public abstract class AppTest : IDisposable
{
    readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    WebApplication server;

    protected AppTest()
    {
        server = OfficeServer.Server.Start(new[] { "--urls", "http://127.0.0.1:0", "--Database", database });
        Phone.Start(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".properties"));
        App.mp.m_szServer = server.Urls.First();
    }

    public void Dispose() => StopServer();

    protected void StopServer()
    {
        WebApplication running = server;
        server = null;
        if (running != null)
            Task.Run(() => running.DisposeAsync().AsTask()).Wait();
    }

    protected static T Find<T>(string name) where T : Element => Phone.Current.FindByName<T>(name);
    protected static void Tap(string name) => Phone.Tap(Find<View>(name));
    protected static IDictionary<string, object> Kept => Application.Current.Properties;
    protected static string Alert => Phone.Alerts.LastOrDefault();

    /// <summary>The inspection page's item rows: a description, then a picker or an entry.</summary>
    protected static List<Grid> Items() => Find<StackLayout>("mainPanel").Children.Cast<Grid>().ToList();

    protected static void Login(string name, bool offline)
    {
        Tap(offline ? "btnLoginOffline" : "btnLogin");
        Phone.Type(Find<Entry>("tbName"), name);
        Tap("btnLogin");
    }

    protected static void OpenSites(bool offline)
    {
        Login("Anna Smith", offline);
        Tap("btnSites");
    }

    /// <summary>Saves the first site's Washrooms inspection with Floors set to floors.</summary>
    protected static void SaveInspection(bool offline, string floors)
    {
        OpenSites(offline);
        Tap("btnInspections");
        Phone.Pick((Picker)Items()[0].Children[1], floors);
        Tap("btnSave");
    }

    protected List<string> Query(string sql)
    {
        using var connection = new SqliteConnection("Data Source=" + database);
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
            rows.Add(reader.GetString(0));
        return rows;
    }
}
