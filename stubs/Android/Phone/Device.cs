// The headless phone: its storage folder, permissions, the activity on screen, and the questions
// it puts to the person holding it (dialogs, the media picker), which the screen answers.
using System.Collections.Concurrent;
using Android.App;

namespace Phone
{
    /// <summary>A question waiting for the user: a dialog or a file to pick.</summary>
    public sealed class Question
    {
        public required string Kind { get; init; }
        public string Title { get; init; } = string.Empty;
        public string Message { get; init; } = string.Empty;
        /// <summary>The buttons offered, in order; a prompt also takes typed text.</summary>
        public IReadOnlyList<string> Choices { get; init; } = [];

        internal TaskCompletionSource<string?> Reply { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Answers the question: a button's text, typed text, a file path, or null to cancel.</summary>
        public void Answer(string? reply)
        {
            Device.Questions.TryRemove(this, out _);
            Reply.TrySetResult(reply);
        }

        public override string ToString() => $"[{Kind}] {Title} {Message} {string.Join(" | ", Choices)}".Trim();
    }

    public static class Device
    {
        /// <summary>The phone's storage folder (preferences, app data, HOME).</summary>
        public static string DataDir { get; set; } = Path.GetFullPath("device-data");

        public static Loop Loop { get; private set; } = null!;

        public static HashSet<string> Granted { get; } = new();

        public static List<(int Code, string[] Permissions)> PermissionRequests { get; } = new();

        /// <summary>A permission request waits for the user's answer.</summary>
        internal static bool AskingPermission { get; set; }

        /// <summary>Files the phone opened in another app (Launcher).</summary>
        public static List<string> Opened { get; } = new();

        public static Activity? CurrentActivity { get; set; }

        /// <summary>Questions waiting for an answer, oldest first.</summary>
        public static ConcurrentDictionary<Question, DateTime> Questions { get; } = new();

        internal static int WaitingOnUser => Questions.Count;

        /// <summary>Makes a fresh phone whose storage is the given folder (HOME is set to it).</summary>
        public static void Boot(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Granted.Clear();
            PermissionRequests.Clear();
            AskingPermission = false;
            Opened.Clear();
            Questions.Clear();
            CurrentActivity = null;
            NotificationManager.Instance = new NotificationManager();
            // One main thread per process: MAUI keeps each thread's dispatcher for good.
            Loop ??= new Loop();
            Loop.Forget();
        }

        public static void Post(Action action) => Loop.Post(action);

        public static Task<string?> Ask(Question question)
        {
            Questions[question] = DateTime.UtcNow;
            return question.Reply.Task;
        }
    }
}
