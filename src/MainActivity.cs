/*
 * Serves as the Android entry activity. It stores the results of runtime permission requests as
 * boolean preferences and asks for video access once the image answer arrives. The answer to the
 * notification request is passed to the push service. On startup it makes sure the "cso"
 * notification channel exists, and when a new intent arrives it copies any "NavigationID" extra
 * into preferences under the same key.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using CommunityToolkit.Maui;
using telbevo.Data;

namespace telbevo;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {

        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        // An empty result array gives no answer to store, and every case below reads
        // grantResults[0], which would fail on an empty array.
        if (grantResults.Length ==0)
        {
            return;
        }

        // Only the first result is read, so each request code is handled as a one-permission
        // request; any other code falls through and does nothing.
        switch (requestCode)
        {
            case 1:
                Microsoft.Maui.Storage.Preferences.Set(Constants.PREF_PermissionAndroidReadImages, grantResults[0]==Permission.Granted);
                // Video is asked for only now: Android takes one request at a time.
                if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadMediaVideo) != Permission.Granted)
                    AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.ReadMediaVideo }, 2);
                return;
            case 2:
                // This is the answer to the request-code 2 call made in case 1, stored the same
                // way as the image answer.
                Microsoft.Maui.Storage.Preferences.Set(Constants.PREF_PermissionAndroidReadVideos, grantResults[0]==Permission.Granted);
                return;
            case 3:
                // The notifications answer: push notifications of new jobs follow it.
                IPlatformApplication.Current?.Services.GetService<telbevo.Services.IPushService>()?.ChangeSubscription(grantResults[0]==Permission.Granted);
                return;
        }
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Notification channels exist only from API 26, so older versions skip channel setup
        // entirely.
        if ((int)Build.VERSION.SdkInt >= 26)
        {
            var notificationManager = (NotificationManager?)GetSystemService(Context.NotificationService);
            // The channel is created only when no channel with id "cso" exists, so running
            // OnCreate again leaves it unchanged.
            if (notificationManager.GetNotificationChannel("cso") == null)
            {
                NotificationChannel notificationChannel = new("cso", "cso", NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }
    }


    /// <summary>
    /// When the running activity receives a new intent, its extras are scanned for the
    /// "NavigationID" key and the string value is copied into preferences.
    /// </summary>
    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        if (intent?.Extras != null)
        {
            foreach (var key in intent.Extras.KeySet())
            {
                if (key == "NavigationID")
                {
                    var value = intent.Extras.GetString(key);
                    // The earlier value is cleared first, so the preference always holds the value
                    // from the latest intent.
                    if (Microsoft.Maui.Storage.Preferences.ContainsKey("NavigationID"))
                        Microsoft.Maui.Storage.Preferences.Remove("NavigationID");
                    Microsoft.Maui.Storage.Preferences.Set("NavigationID", value);
                }
            }
        }
    }
}
