// What MAUI Essentials reads from the phone: preferences (a JSON file in the device folder), the
// file system, app and device info, the network, the display, the media picker and the launcher
// (both through the screen). Installed through Essentials' internal setters, before the app is built.
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;

namespace Phone
{
    static class Essentials
    {
        public static void Install(Assembly app)
        {
            var preferences = new PhonePreferences();
            var appInfo = new PhoneAppInfo(app);
            Set(typeof(Preferences), "SetDefault", preferences);
            Set(typeof(FileSystem), "SetCurrent", new PhoneFileSystem());
            Set(typeof(AppInfo), "SetCurrent", appInfo);
            // Version tracking reads the preferences once, so each new phone gets its own.
            Set(typeof(VersionTracking), "SetDefault", Activator.CreateInstance(
                typeof(VersionTracking).Assembly.GetType("Microsoft.Maui.ApplicationModel.VersionTrackingImplementation")!, preferences, appInfo)!);
            Set(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
            Set(typeof(Connectivity), "SetCurrent", new PhoneConnectivity());
            Set(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
            Set(typeof(MediaPicker), "SetDefault", new PhoneMediaPicker());
            Set(typeof(Launcher), "SetDefault", new PhoneLauncher());
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
                .Invoke(null, [(Func<bool>)(() => Device.Loop.IsMainThread), (Action<Action>)Device.Loop.Post]);
        }

        static void Set(Type type, string method, object implementation)
            => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);
    }

    /// <summary>
    /// Every value is kept as text in one indented JSON file per shared name and read from disk on
    /// each call, whereas Android keeps preferences in SharedPreferences.
    /// </summary>
    sealed class PhonePreferences : IPreferences
    {
        readonly object gate = new();
        static string FilePath(string? sharedName) => Path.Combine(Device.DataDir, $"preferences{(string.IsNullOrEmpty(sharedName) ? "" : "-" + sharedName)}.json");

        Dictionary<string, string> Load(string? sharedName)
            => File.Exists(FilePath(sharedName)) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath(sharedName))) ?? new() : new();

        void Change(string? sharedName, Action<Dictionary<string, string>> change)
        {
            lock (gate)
            {
                var values = Load(sharedName);
                change(values);
                File.WriteAllText(FilePath(sharedName), JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        public bool ContainsKey(string key, string? sharedName = null) { lock (gate) return Load(sharedName).ContainsKey(key); }

        public void Remove(string key, string? sharedName = null) => Change(sharedName, v => v.Remove(key));

        public void Clear(string? sharedName = null) => Change(sharedName, v => v.Clear());

        public void Set<T>(string key, T value, string? sharedName = null) => Change(sharedName, v =>
        {
            if (value is null) v.Remove(key);
            else v[key] = value switch
            {
                DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()!
            };
        });

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            string? text;
            lock (gate)
                if (!Load(sharedName).TryGetValue(key, out text))
                    return defaultValue;
            object value = defaultValue switch
            {
                DateTime => DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture)),
                DateTimeOffset => DateTimeOffset.Parse(text, CultureInfo.InvariantCulture),
                _ when typeof(T) == typeof(string) => text,
                _ => Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
            };
            return (T)value;
        }
    }

    sealed class PhoneFileSystem : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Device.DataDir, "cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Device.DataDir, "files")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>The app's name and versions, from the ApplicationDisplayVersion / ApplicationVersion of its project.</summary>
    sealed class PhoneAppInfo(Assembly app) : IAppInfo
    {
        string Metadata(string key) => app.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value ?? "1";
        public string PackageName => app.GetName().Name!;
        public string Name => app.GetName().Name!;
        public string VersionString => Metadata("ApplicationDisplayVersion");
        public Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(1, 0);
        public string BuildString => Metadata("ApplicationVersion");
        /// <summary>
        /// Does nothing here, while MAUI on Android opens the app's system settings page.
        /// </summary>
        public void ShowSettingsUI() { }
        /// <summary>
        /// Always Light here, whatever theme the system uses.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>An Android 14 phone.</summary>
    sealed class PhoneDeviceInfo : IDeviceInfo
    {
        public string Model => "Headless";
        public string Manufacturer => "telbevo";
        public string Name => "phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    sealed class PhoneConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        /// <summary>
        /// Handlers are dropped, so this event never fires, and the network always reads as Wi-Fi
        /// with internet access.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    /// <summary>A 1080 x 2400 portrait screen at density 2.625.</summary>
    sealed class PhoneDisplay : IDeviceDisplay
    {
        /// <summary>
        /// Only stored; unlike the real display, setting it has no effect on a screen.
        /// </summary>
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        /// <summary>
        /// Handlers are dropped, so display changes are never reported.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    /// <summary>The user names the file that is "picked" or "captured".</summary>
    sealed class PhoneMediaPicker : IMediaPicker
    {
        /// <summary>
        /// Options are ignored throughout; instead of a camera or gallery, the screen is asked for
        /// a path, and an empty or null answer gives null, as a cancelled pick does.
        /// </summary>
        public bool IsCaptureSupported => true;

        static async Task<FileResult?> Pick(string kind)
        {
            var path = await Device.Ask(new Question { Kind = kind, Title = "Path of the file" });
            return string.IsNullOrWhiteSpace(path) ? null : PhoneFile.Create(Path.GetFullPath(path.Trim()));
        }

        static async Task<List<FileResult>> PickMany(string kind) => await Pick(kind) is FileResult f ? [f] : [];

        public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Pick("pick photo");
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) => PickMany("pick photo");
        public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => Pick("capture photo");
        public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Pick("pick video");
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => PickMany("pick video");
        public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Pick("capture video");
    }

    /// <summary>
    /// A picked file the app can read: on net10.0 FileResult.OpenReadAsync reaches an internal
    /// virtual that throws, so the phone's file type overrides it (a type emitted once, allowed to
    /// see Essentials' internals as the phone's own platform code is).
    /// </summary>
    public static class PhoneFile
    {
        static readonly Lazy<Type> type = new(Emit);

        public static FileResult Create(string path) => (FileResult)Activator.CreateInstance(type.Value, path)!;

        public static Task<Stream> Open(FileBase file) => Task.FromResult<Stream>(File.OpenRead(file.FullPath));

        static Type Emit()
        {
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PhoneFiles"), AssemblyBuilderAccess.Run);
            assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor([typeof(string)])!, [typeof(FileBase).Assembly.GetName().Name!]));
            var type = assembly.DefineDynamicModule("PhoneFiles").DefineType("PhoneFileResult", TypeAttributes.Public | TypeAttributes.Sealed, typeof(FileResult));
            var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]);
            var il = ctor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)])!);
            il.Emit(OpCodes.Ret);
            var open = type.DefineMethod("PlatformOpenReadAsync", MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
            il = open.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(PhoneFile).GetMethod(nameof(Open))!);
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(open, typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic)!);
            return type.CreateType();
        }
    }

    /// <summary>Opening a file or address: the phone records it and the screen reports it.</summary>
    sealed class PhoneLauncher : ILauncher
    {
        static Task<bool> Open(string what)
        {
            lock (Device.Opened) Device.Opened.Add(what);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Always true here, for any address; nothing is launched, and each open only adds its text
        /// to Device.Opened.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
        public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File?.FullPath ?? string.Empty);
        public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Read by the runtime: the named assembly's internals are open to the assembly that carries it.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
    {
        public string AssemblyName { get; } = assemblyName;
    }
}
