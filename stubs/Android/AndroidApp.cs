// Stand-in for Android.App, AndroidX permission helpers, Firebase messaging and Xamarin's
// message handler, as far as the app calls them.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui.ApplicationModel;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }

    public class Application : Context
    {
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent? Intent { get; set; }

        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnNewIntent(Intent? intent) => Intent = intent;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>How the phone starts the activity.</summary>
        public void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>How the phone hands the activity a new intent (e.g. a notification tap).</summary>
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public NotificationImportance Importance { get; } = importance;
    }

    public class NotificationManager
    {
        internal static NotificationManager Instance { get; set; } = new();

        readonly Dictionary<string, NotificationChannel> channels = new();

        /// <summary>How many times a channel was created; an existing id is not created again.</summary>
        public int ChannelsCreated { get; private set; }

        public NotificationChannel? GetNotificationChannel(string channelId)
            => channels.TryGetValue(channelId, out var c) ? c : null;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (channels.TryAdd(channel.Id, channel))
                ChannelsCreated++;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
            => Phone.Device.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// The user grants the request; the result reaches the activity afterwards, as on a phone.
        /// A request made while another is still being asked is cancelled: it gets empty results.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (Phone.Device.AskingPermission)
            {
                activity.OnRequestPermissionsResult(requestCode, [], []);
                return;
            }
            Phone.Device.AskingPermission = true;
            Phone.Device.PermissionRequests.Add((requestCode, permissions));
            Phone.Device.Post(() =>
            {
                Phone.Device.AskingPermission = false;
                foreach (var p in permissions)
                    Phone.Device.Granted.Add(p);
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray());
            });
        }
    }
}

namespace Android
{
    public static class PlatformExtensions
    {
        extension(Platform)
        {
            /// <summary>The activity on screen.</summary>
            public static Activity? CurrentActivity => Phone.Device.CurrentActivity;
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>The platform's HTTP handler; here the framework's own.</summary>
    public class AndroidMessageHandler : HttpClientHandler { }
}
