/*
 * Uploads the device push token to the server for the engineer stored in preferences. A failed
 * upload is remembered in PREF_PushTokenNeedsUploading, so the next call retries it even when the
 * token is unchanged. ChangeSubscription separately records the notification preference and
 * toggles the topic subscription.
 */
using telbevo.Data;

namespace telbevo.Services;

/// <summary>
/// Handles retrieval and uploading of device identifying push token
/// </summary>

public class PushService : IPushService
{
	private readonly IJsonService _jsonService;
	private readonly IRestService _restService;
	private const string API_PushToken = "Engineer/PostPushTokenV3";
	private const int DEVICE_Android = 1;
	private const int DEVICE_IOS = 2;
	
	public PushService(IJsonService jsonService, IRestService restService)
	{
        _jsonService = jsonService;
		_restService = restService;
	}

    /// <summary>
    /// Returns true when nothing is left to upload, including when the token is empty or no
    /// engineer id is stored. For example, a failed post sets the flag and returns false, and the
    /// next call with the same token posts again.
    /// </summary>
    public async Task<bool> UpdateTokenToServerAsync(string token)
    {
		int eng = Preferences.Get(Constants.PREF_EngineerId, 0);
        bool needsUploading = false;

        if (token.Length > 0 && eng > 0)
		{
			// Posts only when the token differs from the stored PREF_PushToken value or an earlier
			// upload is still pending.
			if (token != Preferences.Get(Constants.PREF_PushToken, string.Empty) || Preferences.Get(Constants.PREF_PushTokenNeedsUploading, false))
            {
                if (eng == 0)
                {
                    needsUploading = true;
                }
                else
                {
                    // Any platform other than Android is reported with the iOS code.
                    PushPayloadModel pushPayloadModel = new PushPayloadModel() { EngId = eng, DeviceOs = (DeviceInfo.Platform == DevicePlatform.Android) ? DEVICE_Android : DEVICE_IOS, Token = token };

                    try
                    {
                        var response = await _restService.PostResponseAsync(API_PushToken, _jsonService.TrySerializeModel(pushPayloadModel), true);

                        if (response == null || !response.IsSuccessStatusCode)
                        {
                            needsUploading = true;
                        }
                    }
                    catch
                    {
                        needsUploading = true;
                    }
                }

                //If success reset preference otherwise result will be used for next request
                Preferences.Set(Constants.PREF_PushTokenNeedsUploading, needsUploading);
            }
        }

        return !needsUploading;
    }
    /// <summary>
    /// Stores the preference and subscribes to, or unsubscribes from, the "cso" topic.
    /// </summary>
    public void ChangeSubscription(bool subscribe)
    {
        Preferences.Set(Constants.PREF_PushNotifications, subscribe);
        if (subscribe) new PushSubscriptionService().Subscribe(); else new PushSubscriptionService().Unsubscribe();
	}

	/// <summary>
	/// base model just for push
	/// </summary>

	class PushPayloadModel
	{
        public int EngId { get; set; }
        public int DeviceOs { get; set; }
        public string Token { get; set; } = string.Empty;
    }
}
