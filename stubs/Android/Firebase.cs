// Stand-in for Firebase Cloud Messaging on the phone: topic subscriptions are kept in the device
// folder; tokens and messages reach the app's messaging service through the phone.
using Android.Content;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new();

        static string TopicsFile => Path.Combine(Directory.CreateDirectory(Path.Combine(Phone.Device.DataDir, "firebase")).FullName, "topics.txt");

        /// <summary>The topics this phone is subscribed to.</summary>
        public IReadOnlyCollection<string> Topics
            => File.Exists(TopicsFile) ? File.ReadAllLines(TopicsFile).Where(t => t.Length > 0).ToHashSet() : [];

        public Task SubscribeToTopic(string topic) => Save(Topics.Append(topic));

        public Task UnsubscribeFromTopic(string topic) => Save(Topics.Where(t => t != topic));

        Task Save(IEnumerable<string> topics)
        {
            File.WriteAllLines(TopicsFile, topics.Distinct());
            return Task.CompletedTask;
        }
    }

    /// <summary>A push message: its data and its notification part.</summary>
    public class RemoteMessage(IDictionary<string, string> data, RemoteMessage.Notification? notification = null)
    {
        public IDictionary<string, string> Data { get; } = data;

        public Notification? GetNotification() => notification;

        public class Notification(string? title, string? body)
        {
            public string? Title { get; } = title;
            public string? Body { get; } = body;
        }
    }

    /// <summary>The service Firebase hands new tokens and arriving messages to.</summary>
    public class FirebaseMessagingService : Context
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}
