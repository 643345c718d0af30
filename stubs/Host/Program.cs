// Stand-in for the phone platform: `dotnet run --project stubs/Host [properties file]`, then commands on standard
// input: tab <title>, tap <n>, type <n> <text>, pick <n> <item>, date <n> <yyyy-MM-dd>, show, quit.
using System.Globalization;
using Host;
using Xamarin.Forms;

Phone.Start(args.Length > 0 ? args[0] : "cleaningmanager.properties");
Console.Write(Phone.Show());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Trim().Split(' ', 3);
    List<View> controls = Phone.Controls();
    View control = words.Length > 1 && int.TryParse(words[1], out int n) && n >= 1 && n <= controls.Count ? controls[n - 1] : null;
    if (control == null && words[0] is "tap" or "type" or "pick" or "date")
    {
        Console.WriteLine("no such control: " + line);
        continue;
    }
    try
    {
        string rest = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "tab": Phone.Tab(line.Trim().Substring(4)); break;
            case "tap": Phone.Tap(control); break;
            case "type": Phone.Type((Entry)control, rest); break;
            case "pick": Phone.Pick((Picker)control, rest); break;
            case "date": Phone.Date((DatePicker)control, DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
            case "show": break;
            default: Console.WriteLine("commands: tab <title>, tap <n>, type <n> <text>, pick <n> <item>, date <n> <yyyy-MM-dd>, show, quit"); continue;
        }
    }
    catch (Exception e) when (e is InvalidCastException || e is FormatException)
    {
        Console.WriteLine("not that kind of control, or not a date: " + line);
        continue;
    }
    Console.Write(Phone.Show());
}
// Xamarin.Forms saves Properties itself when the app goes to sleep. This host never sends the app
// to sleep, so it writes them once here, at quit.
new PropertiesFile().SerializePropertiesAsync(Application.Current.Properties);
