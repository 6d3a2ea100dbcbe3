using Android;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using telbevo.Data;

namespace telbevo.Services
{
    public class PermissionService
    {
        public void RequestStorageAccess()
        {
            // The per-type media permissions only exist from Android 13 (API 33); on older
            // versions nothing is requested here. The version is read as BasePage reads it.
            if (DeviceInfo.Version.Major >= 13) //Android 13
            {
                // Needs a live activity to show the prompt; throws if called before one exists.
                var activity = Platform.CurrentActivity ?? throw new NullReferenceException("Current activity is null");
                if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadMediaImages) != Permission.Granted)
                {
                    // Images and video are requested one after the other, images with request code
                    // 1 and video with 2, so the result handler can tell them apart. Android takes
                    // one request at a time, so video is asked for once images are answered
                    // (MainActivity).
                    ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.ReadMediaImages }, 1);
                }
                else if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadMediaVideo) != Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.ReadMediaVideo }, 2);

                }
                return;
            }
        }
        public void RequestPushNotifications()
        {
            bool isSubscribed = false;
            // Once the flag is stored the whole check is skipped, so a permission revoked later is
            // not noticed here, and the user's own choice on the About page is kept.
            if (!Preferences.ContainsKey(Constants.PREF_PushNotifications)) //only run if not answered already
            {
                var activity = Platform.CurrentActivity ?? throw new NullReferenceException("Current activity is null");
                // The request is asynchronous: its answer reaches MainActivity
                // (OnRequestPermissionsResult, request code 3), which stores it in the flag and
                // subscribes or unsubscribes. The permission exists from Android 13 only; older
                // versions always allow notifications.
                if (DeviceInfo.Version.Major >= 13 && ContextCompat.CheckSelfPermission(activity, Manifest.Permission.PostNotifications) == Permission.Denied)
                {
                    ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.PostNotifications }, 3);
                }
                else
                {
                    // Already granted: the flag is stored in step with the topic subscription.
                    Preferences.Set(Constants.PREF_PushNotifications, !isSubscribed);
                    FirebaseMessaging.Instance.SubscribeToTopic("cso");
                }
            }
        }
    }
}
