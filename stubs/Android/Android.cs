// Stand-in for the Android platform types the app calls (Mono.Android), run headless.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 14.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    /// <summary>
    /// Holds only string values, unlike Android's Bundle, which also stores numbers, booleans,
    /// parcelables and more.
    /// </summary>
    public class Bundle
    {
        readonly Dictionary<string, string?> values = new();

        public ICollection<string> KeySet() => values.Keys;
        public string? GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string? value) => values[key] = value;
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        /// <summary>
        /// Only the notification service name gives an object here, and every other name gives
        /// null, whereas Android's Context returns many system services.
        /// </summary>
        public virtual object? GetSystemService(string name)
            => name == NotificationService ? Android.App.NotificationManager.Instance : null;
    }

    public class Intent
    {
        public Bundle? Extras { get; private set; }

        public Intent PutExtra(string name, string? value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Views
{
    public enum SoftInput { AdjustResize = 16 }
}
