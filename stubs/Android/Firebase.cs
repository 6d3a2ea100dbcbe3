// Stand-in for Firebase Cloud Messaging on the phone: topic subscriptions and the device's token
// are kept in the device folder; the token and arriving messages reach the app's messaging
// service (the class the app declares as a Firebase service), as Firebase hands them over.
using System.Reflection;
using System.Text.Json;
using Android.App;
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

        static string TokenFile => Path.Combine(Path.GetDirectoryName(TopicsFile)!, "token.txt");

        /// <summary>The device's push token, once Firebase has made one.</summary>
        public string? Token => File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;

        static FirebaseMessagingService? service;

        /// <summary>When the app starts: its messaging service is found, and a first token handed to it.</summary>
        internal static void AppStarted(Assembly app)
        {
            var type = app.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && t.GetCustomAttribute<ServiceAttribute>() != null);
            service = type == null ? null : (FirebaseMessagingService)Activator.CreateInstance(type)!;
            if (service != null && Instance.Token == null)
            {
                var token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
                File.WriteAllText(TokenFile, token);
                Phone.Device.Post(() => service.OnNewToken(token));
            }
        }

        /// <summary>
        /// A message arrives, as JSON {"data": {...}, "notification": {"title": ..., "body": ...}}.
        /// With the app in the background a notification goes to the tray and the user taps it:
        /// the activity gets an intent with the data. Otherwise the messaging service gets it.
        /// </summary>
        public static void Deliver(string json)
        {
            using var doc = JsonDocument.Parse(json);
            var data = doc.RootElement.TryGetProperty("data", out var d)
                ? d.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()! : p.Value.GetRawText())
                : new Dictionary<string, string>();
            RemoteMessage.Notification? notification = doc.RootElement.TryGetProperty("notification", out var n)
                ? new(n.TryGetProperty("title", out var t) ? t.GetString() : null, n.TryGetProperty("body", out var b) ? b.GetString() : null)
                : null;

            if (Phone.Host.IsAsleep && notification != null && Phone.Device.CurrentActivity is Activity activity)
            {
                var intent = new Intent();
                foreach (var (key, value) in data)
                    intent.PutExtra(key, value);
                Phone.Device.Post(() =>
                {
                    activity.PerformNewIntent(intent);
                    Phone.Host.Resume();
                });
            }
            else if (service != null)
            {
                Phone.Device.Post(() => service.OnMessageReceived(new RemoteMessage(data, notification)));
            }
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
