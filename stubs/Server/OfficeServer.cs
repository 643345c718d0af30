// Stand-in for the office server: the functions the app calls, over its own SQLite database.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace OfficeServer;

public static class Server
{
    // The key and IV that App.Encrypt uses for the (enc) parameters.
    static readonly byte[] Key = Encoding.ASCII.GetBytes("CleaningManagerInspectionKey2024");
    static readonly byte[] IV = Encoding.ASCII.GetBytes("CleaningManagerI");

    /// <summary>
    /// Starts the server: --urls (default http://127.0.0.1:5000) and --Database (default officeserver.db in
    /// the working folder, created from schema.sql when it does not exist). app.Urls has the address it took.
    /// </summary>
    public static WebApplication Start(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5000");
        // AddSQLData carries a whole encrypted report in its query.
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Limits.MaxRequestLineSize = 1 << 20;
            k.Limits.MaxRequestHeadersTotalSize = 1 << 20;
        });
        var app = builder.Build();
        string database = Path.GetFullPath(builder.Configuration["Database"] ?? "officeserver.db");
        if (!File.Exists(database))
        {
            using var schema = new StreamReader(typeof(Server).Assembly.GetManifestResourceStream("schema.sql"));
            Execute(database, schema.ReadToEnd());
        }
        Map(app, database);
        app.StartAsync().Wait();
        return app;
    }

    static void Map(WebApplication app, string db)
    {
        app.MapGet("/GetVersion", () => "Office server stand-in 1.0");
        app.MapGet("/W8NFCUsersByName", (string szName) =>
            Rows(db, "select Name from USERS where @n = 'AllUsers' or lower(Name) = lower(@n) order by Name", ("@n", Decrypt(szName))));
        app.MapGet("/CMSiteData", () => Rows(db, "select Name, ID from SITES order by Name"));
        app.MapGet("/CMFullDataEx", (int nID) => Rows(db,
            "select ID, 'Client ID', ClientRef, 'Contact 1', Contact1, 'Contact 2', Contact2, 'Address', Address from SITES where @n = 0 or ID = @n order by ID",
            ("@n", nID)));
        app.MapGet("/CMFullNotesEx", (int nID) => Rows(db, "select ID, 'Site Notes', Notes from SITES where @n = 0 or ID = @n order by ID", ("@n", nID)));
        app.MapGet("/CMInspections", () => Rows(db, "select Name, ID from INSPECTIONS order by ID"));
        app.MapGet("/CMInspectionItemsFilled", (int nID, int nEvalID) => ItemsFilled(db, nID, nEvalID));
        app.MapGet("/CMInspectionSave", (string phonetime, int nNameID, string name, int nEvalID, string eval, string EvalItems) =>
        {
            foreach (string[] item in Split(EvalItems))
            {
                Execute(db, "insert into RESULTS values (@s, @e, @en, @i, @d, @r, @st, @t)", ("@s", nNameID), ("@e", nEvalID),
                    ("@en", Decrypt(eval)), ("@i", Decrypt(item[2])), ("@d", Decrypt(item[0])), ("@r", Decrypt(item[1])),
                    ("@st", Decrypt(name)), ("@t", phonetime));
            }
            return "OK";
        });
        app.MapGet("/GetSQLData", (int TID, string szSQL) => Rows(db, Decrypt(szSQL)));
        app.MapGet("/AddSQLData", (int TID, string szSQL) =>
        {
            string[][] columns = Split(Decrypt(szSQL));
            string names = string.Join(", ", columns.Select(c => "\"" + c[0].Replace("\"", "\"\"") + "\""));
            string values = string.Join(", ", columns.Select((c, i) => "@p" + i));
            Execute(db, $"insert into TEMPLATE_{TID} ({names}) values ({values})", columns.Select((c, i) => ("@p" + i, (object)c[1])).ToArray());
            return "OK";
        });
        app.MapGet("/GetInspectionReport", (string dateFrom, string dateTo, string clientID, string reportType) =>
        {
            string to = DateTime.Parse(Decrypt(dateTo)).Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
            var table = new XElement("table", Row("Date", "Inspection", "Staff", "Item", "Result"));
            foreach (string[] r in Split(Rows(db,
                "select PhoneTime, EvalName, Staff, Description, Result from RESULTS where SiteID = @s and PhoneTime >= @f and PhoneTime < @t order by PhoneTime, rowid",
                ("@s", Decrypt(clientID)), ("@f", Decrypt(dateFrom)), ("@t", to))))
            {
                table.Add(Row(r));
            }
            return new XElement("body", table).ToString(SaveOptions.DisableFormatting);
        });
    }

    static XElement Row(params string[] cells) => new XElement("tr", cells.Select(c => new XElement("td", c)));

    static string ItemsFilled(string db, int site, int eval)
    {
        string[] last = Split(Rows(db, "select PhoneTime, Staff from RESULTS where SiteID = @s and EvalID = @e order by PhoneTime desc, rowid desc limit 1",
            ("@s", site), ("@e", eval))).FirstOrDefault() ?? new[] { "", "" };
        var items = new XElement("ITEMS", new XAttribute("LASTDATE", last[0]), new XAttribute("LASTSTAFF", last[1]));
        foreach (string[] it in Split(Rows(db, "select ID, EvalID, Description, DropDown from ITEMS where @e = 0 or EvalID = @e order by ID", ("@e", eval))))
        {
            string selection = Split(Rows(db, "select Result from RESULTS where SiteID = @s and ItemID = @i order by PhoneTime desc, rowid desc limit 1",
                ("@s", site), ("@i", it[0]))).FirstOrDefault()?[0] ?? "";
            items.Add(new XElement("ITEM", new XAttribute("ID", it[0]), new XAttribute("EVALID", it[1]), new XAttribute("DESCRIPTION", it[2]),
                new XAttribute("DROPDOWN", it[3]), new XAttribute("LASTSELECTION", selection),
                new XElement("OPTIONS", Split(Rows(db, "select Description from OPTIONS where ItemID = @i order by rowid", ("@i", it[0])))
                    .Select(o => new XElement("OPTION", new XAttribute("DESCRIPTION", o[0]))))));
        }
        return items.ToString(SaveOptions.DisableFormatting);
    }

    static string Decrypt(string hex)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(hex), IV));
    }

    // "a:::b;;;c:::d;;;" into its rows and fields.
    static string[][] Split(string rows) =>
        rows.Split(";;;")[..^1].Select(r => r.Split(":::")).ToArray();

    // Each row's fields joined by ":::", each row ended by ";;;".
    static string Rows(string db, string sql, params (string, object)[] ps)
    {
        using var con = Open(db, sql, ps, out var cmd);
        using var reader = cmd.ExecuteReader();
        var sb = new StringBuilder();
        while (reader.Read())
        {
            sb.Append(string.Join(":::", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))) + ";;;");
        }
        return sb.ToString();
    }

    static void Execute(string db, string sql, params (string, object)[] ps)
    {
        using var con = Open(db, sql, ps, out var cmd);
        cmd.ExecuteNonQuery();
    }

    static SqliteConnection Open(string db, string sql, (string, object)[] ps, out SqliteCommand cmd)
    {
        var con = new SqliteConnection("Data Source=" + db);
        con.Open();
        cmd = con.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in ps)
            cmd.Parameters.AddWithValue(name, value);
        return con;
    }
}
