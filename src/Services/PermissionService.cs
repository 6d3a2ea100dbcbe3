using Android;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace telbevo.Services
{
    public class PermissionService
    {
        public void RequestStorageAccess()
        {
            // The per-type media permissions only exist from Android 13 (API 33); on older
            // versions nothing is requested here.
            if (OperatingSystem.IsAndroidVersionAtLeast(33)) //Android 13
            {
                // Needs a live activity to show the prompt; throws if called before one exists.
                var activity = Platform.CurrentActivity ?? throw new NullReferenceException("Current activity is null");
                if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadMediaImages) != Permission.Granted)
                {
                    // Images and video are requested one after the other with the same request
                    // code, so a result handler cannot tell them apart by code alone.
                    ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.ReadMediaImages }, 1);
                }
                if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadMediaVideo) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.ReadMediaVideo }, 1);

                }
                return;
            }
        }
        public void RequestPushNotifications()
        {
            bool isSubscribed = false;
            // Once the stored flag is true the whole check is skipped, so a permission revoked
            // later is not noticed here.
            if (Preferences.Get("pref10", false) == false) //only run if not subscribed already
            {
                var activity = Platform.CurrentActivity ?? throw new NullReferenceException("Current activity is null");
                // The request is asynchronous, so the check straight after it usually still sees
                // the old state on first run; the flag stays false and the next call tries again.
                if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.PostNotifications) == Permission.Denied)
                {
                    ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.PostNotifications }, 3);
                }
                if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.PostNotifications) == Permission.Granted)
                {
                    // Stores true when granted and false otherwise, keeping the flag in step with
                    // the topic subscription.
                    Preferences.Set("pref10", !isSubscribed);
                    FirebaseMessaging.Instance.SubscribeToTopic("cso");
                }
                else
                {
                    Preferences.Set("pref10", isSubscribed);
                    FirebaseMessaging.Instance.UnsubscribeFromTopic("cso");
                }
            }
        }
    }
}
