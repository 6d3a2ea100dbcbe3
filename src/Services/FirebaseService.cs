using Android.App;
using Firebase.Messaging;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.Services;

/// <summary>
/// The service Firebase hands the device's push token and arriving messages to. A new token is kept
/// and marked for upload, which Jobs Overview does on its next start; new jobs in a message reach
/// Jobs Overview when it is showing.
/// </summary>
[Service(Exported = false)]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class FirebaseService : FirebaseMessagingService
{
    private const string DATA_Csos = "csos";

    public override void OnNewToken(string token)
    {
        base.OnNewToken(token);

        Preferences.Set(Constants.PREF_PushToken, token);
        Preferences.Set(Constants.PREF_PushTokenNeedsUploading, true);
    }

    public override void OnMessageReceived(RemoteMessage message)
    {
        base.OnMessageReceived(message);

        if (message.Data.TryGetValue(DATA_Csos, out var json)
            && IPlatformApplication.Current?.Services.GetService<IJsonService>() is IJsonService jsonService)
        {
            CsoListOnAppServer[] downloadable = jsonService.TryDeserializeArray<CsoListOnAppServer>(json);

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (downloadable.Length > 0 && Shell.Current?.CurrentPage is MainPage mainPage)
                {
                    await mainPage.ProcessPushNotifAsync(downloadable);
                }
            });
        }
    }
}
