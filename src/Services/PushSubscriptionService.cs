/*
 * Subscribes and unsubscribes the device from the "cso" Firebase Cloud Messaging topic; both
 * methods swallow every exception, so callers never learn whether the call failed.
 */
using Firebase.Messaging;

namespace telbevo.Services
{
    public class PushSubscriptionService
    {
        public void Subscribe()
        {
            try
            {
                FirebaseMessaging.Instance.SubscribeToTopic("cso");
            }
            catch
            {
                //Unable to subscribe
            }
        }

        public void Unsubscribe()
        {
            try
            {
                FirebaseMessaging.Instance.UnsubscribeFromTopic("cso");

            }
            catch
            {
                //Unable to unsubscribe
            }
        }
    }
}
