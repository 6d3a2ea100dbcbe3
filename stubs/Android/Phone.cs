// The headless phone: its storage, permissions and main loop, shared by the stand-ins.
using Android.App;

namespace Phone
{
    public static class Device
    {
        /// <summary>The phone's storage folder (preferences, app data, HOME).</summary>
        public static string DataDir { get; set; } = Path.GetFullPath("device-data");

        public static HashSet<string> Granted { get; } = new();

        public static List<(int Code, string[] Permissions)> PermissionRequests { get; } = new();

        public static Activity? CurrentActivity { get; set; }

        public static void Post(Action action) => action();
    }

    public static class Host
    {
        public static void StartApplication(Microsoft.Maui.MauiApplication application, Func<MauiApp> createMauiApp)
        {
            var app = createMauiApp();
            application.Started(app.Services, app.Services.GetRequiredService<IApplication>());
        }

        public static void CreateWindow(Activity activity) { }
    }
}
