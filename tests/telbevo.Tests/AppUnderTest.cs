using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Helpers;
using Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace telbevo.Tests;

/// <summary>
/// The app on a fresh phone (its own device folder), driven through the screen as a user does:
/// find by the text shown, tap, type, answer dialogs.
/// </summary>
public sealed class AppUnderTest
{
    public Session Session { get; }
    public string DeviceDir { get; }

    AppUnderTest(Session session, string dir)
    {
        Session = session;
        DeviceDir = dir;
    }

    /// <summary>
    /// Starts the app against the back office; preferences given are on the phone before it
    /// starts. With a device folder given, the phone keeps what it had (a restart).
    /// </summary>
    public static AppUnderTest Start(BackOfficeUnderTest? backOffice = null, Dictionary<string, string>? preferences = null, string? dir = null)
    {
        dir ??= Path.Combine(Path.GetTempPath(), "telbevo-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("TELBEVO_API_URL", backOffice?.ApiUrl ?? "http://127.0.0.1:9/api/");
        // A new app process would start with these cleared; earlier apps of this test run must not
        // receive its messages or hold its busy flag.
        StrongReferenceMessenger.Default.Reset();
        BusyHelper.IsNotBusyImmediately();
        if (preferences != null)
            File.WriteAllText(Path.Combine(dir, "preferences.json"), JsonSerializer.Serialize(preferences));
        return new AppUnderTest(Session.Start(dir), dir);
    }

    public string Screen => Session.Render();

    public string Documents => Path.Combine(DeviceDir, "Documents");

    public Question Question => Session.Question;

    public void Tap(string text) => Session.Tap(text);

    /// <summary>Types into the first field under the line that shows the label.</summary>
    public void Type(string label, string text)
    {
        Session.Render();
        var items = Session.Items.ToList();
        int at = items.FindIndex(i => i.Text.Contains(label));
        var field = items.Skip(at + 1).FirstOrDefault(i => i.Kind == "type");
        Assert.True(at >= 0 && field != null, $"No field under {label}:\n{Screen}");
        Session.Type(field, text);
    }

    public void Run(string command)
    {
        Session.Render();
        Session.Run(command);
    }

    public void Answer(string choice) => Session.Answer(choice);

    /// <summary>Waits until the screen shows the text.</summary>
    public string WaitFor(string text, int timeoutMs = 30000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        string screen;
        while (!(screen = Screen).Contains(text))
        {
            Assert.True(DateTime.UtcNow < until, $"Never shown: {text}\n{screen}\n{string.Join("\n", Session.Errors)}");
            Thread.Sleep(100);
        }
        return screen;
    }

    /// <summary>Signs in as the engineer through the Login screen and waits for Jobs Overview.</summary>
    public void SignIn(string email, string password)
    {
        WaitFor("Forgot Password?");
        Type("Username", email);
        Type("Password", password);
        Tap("Login");
        WaitFor("Jobs Overview");
    }

    public void SetPreference(string key, object value) => Phone.Device.Loop.Invoke(() =>
    {
        switch (value)
        {
            case int i: Preferences.Set(key, i); break;
            case bool b: Preferences.Set(key, b); break;
            case DateTime d: Preferences.Set(key, d); break;
            default: Preferences.Set(key, value.ToString()); break;
        }
        return 0;
    });

    /// <summary>Runs the app's own service on the phone's main thread (e.g. to put a report on the device).</summary>
    public T Use<T, TService>(Func<TService, T> use) where TService : notnull
        => Phone.Device.Loop.Invoke(() => use(IPlatformApplication.Current!.Services.GetRequiredService<TService>()));

    /// <summary>A file the app keeps in the documents folder, decoded (Base64 of UTF-8 JSON).</summary>
    public string DeviceFile(string name)
        => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(Documents, name))));

    /// <summary>Opens the main menu and taps the entry.</summary>
    public void Menu(string entry)
    {
        Tap("[IconMenu]");
        Tap(entry);
    }

    public void Swipe(string row)
    {
        Session.Render();
        var items = Session.Items.ToList();
        var swipe = items.Take(items.FindIndex(i => i.Text.Contains(row))).Last(i => i.Kind == "swipe");
        Run("swipe " + swipe.Number);
    }

    public string Preference(string key)
    {
        var prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(DeviceDir, "preferences.json")))!;
        return prefs.TryGetValue(key, out var value) ? value : null;
    }
}
