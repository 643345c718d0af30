// Stand-in for the phone platform: the services Xamarin.Forms asks a platform for, a main loop, and the
// Properties kept in a file between runs.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host;

/// <summary>
/// Runs posted work one at a time on the main thread and counts the operations (async void calls) under way.
/// </summary>
public class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
    int pending;
    public readonly Thread Thread = Thread.CurrentThread;

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
    public override void OperationStarted() => Interlocked.Increment(ref pending);
    public override void OperationCompleted() => Interlocked.Decrement(ref pending);

    /// <summary>Runs the queued work until no operation is pending, for 30 seconds at the most.</summary>
    public void RunUntilIdle()
    {
        DateTime end = DateTime.Now.AddSeconds(30);
        while (queue.TryTake(out var work) || (Volatile.Read(ref pending) > 0 && queue.TryTake(out work, Remaining(end))))
        {
            work.Item1(work.Item2);
        }
    }

    static TimeSpan Remaining(DateTime end) => end > DateTime.Now ? end - DateTime.Now : TimeSpan.Zero;
}

public class Platform : IPlatformServices
{
    public bool IsInvokeRequired => Thread.CurrentThread != Phone.Loop.Thread;
    public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
    public string RuntimePlatform => Device.Android;

    public void BeginInvokeOnMainThread(Action action) => Phone.Loop.Post(_ => action(), null);

    public void StartTimer(TimeSpan interval, Func<bool> callback) =>
        Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() => { if (callback()) StartTimer(interval, callback); }));

    public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

    public Ticker CreateTicker() => new NoTicker();
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
    public Color GetNamedColor(string name) => Color.Default;
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
    public IIsolatedStorageFile GetUserStoreForApplication() => null;
    public void QuitApplication() { }
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

    class NoTicker : Ticker
    {
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }
}

public class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>Keeps Application.Current.Properties in a file, as a phone keeps them between runs.</summary>
public class PropertiesFile : IDeserializer
{
    public static string Path;

    public Task<IDictionary<string, object>> DeserializePropertiesAsync()
    {
        var kept = File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new();
        return Task.FromResult<IDictionary<string, object>>(kept.ToDictionary(kv => kv.Key, kv => (object)kv.Value));
    }

    public Task SerializePropertiesAsync(IDictionary<string, object> properties)
    {
        File.WriteAllText(Path, JsonSerializer.Serialize(properties.ToDictionary(kv => kv.Key, kv => kv.Value as string)));
        return Task.CompletedTask;
    }
}
