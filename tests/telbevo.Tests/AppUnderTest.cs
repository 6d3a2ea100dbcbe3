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
        var items = Lines();
        int at = Line(items, label);
        var field = items.Skip(at + 1).FirstOrDefault(i => i.Kind == "type");
        Assert.True(at >= 0 && field != null, $"No field under {label}:\n{Screen}");
        Session.Type(field, text);
    }

    /// <summary>Taps (or ticks) the first item (of the kind, if given) under the (nth) line that shows the label.</summary>
    public void TapUnder(string label, string kind = null, int skip = 0, int nth = 0)
    {
        var items = Lines();
        int at = Line(items, label);
        for (int n = 0; n < nth && at >= 0; n++)
            at = items.FindIndex(at + 1, i => i.Text.Contains(label));
        var item = items.Skip(at + 1).Where(i => i.Number > 0 && (kind == null || i.Kind == kind)).Skip(skip).FirstOrDefault();
        Assert.True(at >= 0 && item != null, $"Nothing to tap under {label}:\n{Screen}");
        if (item.Kind == "check")
            Session.Check(item);
        else
            Session.Tap(item);
    }

    List<ScreenItem> Lines()
    {
        Session.Render();
        return Session.Items.ToList();
    }

    /// <summary>The line that shows exactly the label, else the first that contains it.</summary>
    static int Line(List<ScreenItem> items, string label)
    {
        int exact = items.FindIndex(i => i.Text == label);
        return exact >= 0 ? exact : items.FindIndex(i => i.Text.Contains(label));
    }

    public void Run(string command)
    {
        Session.Render();
        Session.Run(command);
    }

    public void Answer(string choice) => Session.Answer(choice);

    /// <summary>Waits until the screen shows the text, and then until the app is idle.</summary>
    public string WaitFor(string text, int timeoutMs = 30000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        string screen;
        while (!(screen = Screen).Contains(text))
        {
            Assert.True(DateTime.UtcNow < until, $"Never shown: {text}\n{screen}\n{string.Join("\n", Session.Errors)}");
            Thread.Sleep(100);
        }
        // Work the app started off the main thread (not awaited by a handler) shows only when it
        // posts back, so the app is given a moment to do so.
        Session.WaitIdle();
        Thread.Sleep(300);
        Session.WaitIdle();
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

    /// <summary>A JPEG picture outside the app (as in the phone's gallery), for the media picker.</summary>
    public string Picture(string name, int width = 1600, int height = 1200)
    {
        var path = Path.Combine(DeviceDir, "gallery", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var bitmap = new SkiaSharp.SKBitmap(width, height);
        bitmap.Erase(SkiaSharp.SKColors.SteelBlue);
        using var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>A small MP4 (its header boxes: duration and frame size), padded to the size given.</summary>
    public string Video(string name, double seconds, int width = 640, int height = 360, int size = 4096)
    {
        static byte[] Box(string type, params byte[][] body)
        {
            var content = body.SelectMany(b => b).ToArray();
            return [.. BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(content.Length + 8)), .. System.Text.Encoding.ASCII.GetBytes(type), .. content];
        }
        static byte[] Int(int value) => BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(value));
        var mvhd = Box("mvhd", new byte[12], Int(1000), Int((int)(seconds * 1000)), new byte[80]);
        var tkhd = Box("tkhd", new byte[76], Int(width << 16), Int(height << 16));
        var head = Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom"), new byte[4]).Concat(Box("moov", mvhd, Box("trak", tkhd))).ToArray();
        var path = Path.Combine(DeviceDir, "gallery", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, [.. head, .. Box("mdat", new byte[Math.Max(0, size - head.Length - 8)])]);
        return path;
    }

    /// <summary>Chooses the item in the drop-down on screen.</summary>
    public void Choose(string item)
    {
        Session.Render();
        Session.Run($"pick {Session.Items.First(i => i.Kind == "pick").Number} {item}");
    }

    /// <summary>Draws a stroke on the signature pad on screen.</summary>
    public void Draw(string points)
    {
        Session.Render();
        Session.Run($"draw {Session.Items.First(i => i.Kind == "draw").Number} {points}");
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
