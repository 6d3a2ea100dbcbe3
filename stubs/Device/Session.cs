// The phone in use: starts the app as Android does (the Application, then the launcher activity),
// shows the current page as numbered text lines, as a renderer would draw it, and carries out the
// user's actions on them. The Device program and the tests both drive the app through this.
using System.Globalization;
using System.Reflection;
using Android.Runtime;
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Maui.Views;

namespace Phone
{
    /// <summary>One line of the screen; Number is set when the user can act on it.</summary>
    public sealed record ScreenItem(int Number, string Kind, string Text, object Target);

    public sealed class Session
    {
        public List<string> Errors { get; } = new();
        public IReadOnlyList<ScreenItem> Items { get; private set; } = [];
        int openedBefore;
        readonly HashSet<object> revealed = new();
        Dictionary<string, string> glyphs = new();

        /// <summary>Boots a phone on the device folder and starts the app on it.</summary>
        public static Session Start(string deviceDir)
        {
            Device.Boot(deviceDir);
            PopupExtensions.Shown.Clear();
            var session = new Session();
            Device.Loop.Error = e => { lock (session.Errors) session.Errors.Add(e.ToString()); };
            Device.Post(() =>
            {
                new telbevo.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
                new telbevo.MainActivity().PerformCreate(null);
            });
            session.WaitIdle();
            return session;
        }

        public Question? Question => Device.Questions.OrderBy(q => q.Value).Select(q => q.Key).FirstOrDefault();

        /// <summary>
        /// Waits until the app has nothing left to do but wait for the user. While a dialog waits
        /// for an answer, the rest of the app must also have been still for a while.
        /// </summary>
        public void WaitIdle(int timeoutMs = 60000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            int quiet = 0;
            long executed = Device.Loop.Executed;
            while (quiet < (Device.Questions.Count > 0 ? 16 : 4) && DateTime.UtcNow < until)
            {
                Thread.Sleep(50);
                bool still = Device.Loop.Executed == executed;
                executed = Device.Loop.Executed;
                quiet = Device.Loop.IsIdle && (still || Device.Questions.Count == 0) ? quiet + 1 : 0;
            }
        }

        // Screen

        /// <summary>The page on screen (the modal on top, if any) and the questions waiting, as text.</summary>
        public string Render()
        {
            Items = Device.Loop.Invoke(() =>
            {
                var items = new List<ScreenItem>();
                if (glyphs.Count == 0) glyphs = LoadGlyphs();
                if (PopupExtensions.Shown.LastOrDefault() is Popup popup)
                    Walk(popup.Content!, items, false);
                else if (Host.CurrentPage is Page page)
                    Walk(page, items, false);
                return items;
            });
            var lines = Items.Select(i => i.Number > 0 ? $"[{i.Number}] {i.Text}" : $"    {i.Text}").ToList();
            lock (Device.Opened)
                lines.AddRange(Device.Opened.Skip(openedBefore).Select(o => $"(opened {o})"));
            if (Question is Question q)
            {
                lines.Add($"== {q.Kind}: {q.Title}");
                if (q.Message.Length > 0) lines.Add("   " + q.Message.Replace("\n", "\n   "));
                lines.AddRange(q.Choices.Select((c, i) => $"   ({i + 1}) {c}"));
            }
            return string.Join(Environment.NewLine, lines);
        }

        void Walk(Element element, List<ScreenItem> items, bool inTappable)
        {
            if (element is VisualElement { IsVisible: false })
                return;

            void Add(string kind, string text, bool acts, object? target = null)
                => items.Add(new ScreenItem(acts ? items.Count(i => i.Number > 0) + 1 : 0, kind, text, target ?? element));

            // A field marked as failed validation (light pink), as the user would see it.
            if (element is Border border && border.BackgroundColor == Colors.LightPink)
                Add("mark", "(!) marked as missing or wrong:", false);

            bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (tappable && !inTappable)
            {
                Add("tap", Flatten(TextOf(element)), true);
                inTappable = true;
            }

            switch (element)
            {
                case Label label:
                    if (!inTappable && TextOf(label) is { Length: > 0 } text) Add("text", Flatten(text), false);
                    return;
                case Entry or Editor:
                    var input = (InputView)element;
                    Add("type", (element is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text) ? new string('*', input.Text.Length) : input.Text) is { Length: > 0 } t ? $"<{Flatten(t)}>" : $"<({input.Placeholder})>", true);
                    return;
                case CheckBox box:
                    Add("check", box.IsChecked ? "[x]" : "[ ]", true);
                    return;
                case Switch toggle:
                    Add("check", toggle.IsToggled ? "(on)" : "(off)", true);
                    return;
                case DatePicker date:
                    Add("date", date.Date?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "(no date)", true);
                    return;
                case TimePicker time:
                    Add("time", time.Time?.ToString(@"hh\:mm", CultureInfo.InvariantCulture) ?? "(no time)", true);
                    return;
                case Picker picker:
                    Add("pick", $"{picker.Title} {{{picker.SelectedItem ?? "none"}}} of: {string.Join(", ", picker.Items)}".Trim(), true);
                    return;
                case Image image:
                    if (!inTappable && image.Source is FileImageSource { File: { Length: > 0 } file }) Add("image", $"<image {Path.GetFileName(file)}>", false);
                    return;
                case Button button:
                    Add("button", Flatten(button.Text ?? ""), true);
                    return;
                case DrawingView pad:
                    Add("draw", $"<signature pad: {pad.Lines.Count} strokes>", true);
                    return;
                case SwipeView swipe:
                    Add("swipe", "<swipe>", true);
                    if (swipe.Content != null) Walk(swipe.Content, items, inTappable);
                    if (swipe.BindingContext != null && revealed.Contains(swipe.BindingContext))
                        foreach (var item in swipe.LeftItems.OfType<SwipeItem>())
                            Add("swipeitem", item.Text, true, item);
                    return;
                case ItemsView list:
                    foreach (var item in list.ItemsSource?.Cast<object>() ?? [])
                    {
                        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                        if (template?.CreateContent() is View cell)
                        {
                            cell.BindingContext = item;
                            Walk(cell, items, inTappable);
                        }
                    }
                    return;
            }

            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
                Walk(child, items, inTappable);
        }

        string TextOf(Element element) => element switch
        {
            Label { FormattedText: not null } l => string.Concat(l.FormattedText.Spans.Select(s => Glyphs(s.Text))),
            Label l => Glyphs(l.Text),
            VisualElement { IsVisible: false } => "",
            Image { Source: FileImageSource { File: { Length: > 0 } file } } => $"<image {Path.GetFileName(file)}>",
            _ => string.Join(" ", ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().Select(TextOf).Where(t => t.Trim().Length > 0))
        };

        string Glyphs(string? text) => string.Concat((text ?? "").Select(c => c >= '\ue000' && c <= '\uf8ff' && glyphs.TryGetValue(c.ToString(), out var key) ? $"[{key}]" : c.ToString()));

        static string Flatten(string text) => string.Join(" / ", text.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));

        /// <summary>The glyph names, from the app's FontIcons resource keys.</summary>
        static Dictionary<string, string> LoadGlyphs()
        {
            var map = new Dictionary<string, string>();
            void Read(ResourceDictionary d)
            {
                foreach (var key in d.Keys)
                    if (d.TryGetValue(key, out var value) && value is string { Length: 1 } s && s[0] >= '\ue000' && s[0] <= '\uf8ff') map.TryAdd(s, key);
                foreach (var merged in d.MergedDictionaries) Read(merged);
            }
            if (Application.Current != null) Read(Application.Current.Resources);
            return map;
        }

        /// <summary>The first screen line that shows the text (and that can be acted on, if asked).</summary>
        public ScreenItem Find(string text, bool actionable = true)
        {
            Render();
            return Items.FirstOrDefault(i => (!actionable || i.Number > 0) && i.Text.Contains(text, StringComparison.Ordinal))
                ?? throw new InvalidOperationException($"Not on screen: {text}\n{Render()}");
        }

        // Actions

        /// <summary>Carries out one screen command (see the README) and waits for the app.</summary>
        public void Run(string command)
        {
            var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            ScreenItem Item() => Items.FirstOrDefault(i => i.Number == int.Parse(parts[1])) ?? throw new InvalidOperationException("No item " + parts[1]);
            string Rest() => parts.ElementAtOrDefault(2) ?? "";
            switch (parts[0])
            {
                case "tap": Tap(Item()); break;
                case "type": Type(Item(), Rest()); break;
                case "swipe": Swipe(Item()); return;
                case "check": Check(Item()); break;
                case "pick": Pick(Item(), Rest()); break;
                case "date": SetDate(Item(), DateTime.ParseExact(Rest(), "dd/MM/yyyy", CultureInfo.InvariantCulture)); break;
                case "time": SetTime(Item(), TimeSpan.ParseExact(Rest(), @"hh\:mm", CultureInfo.InvariantCulture)); break;
                case "draw": Draw(Item(), Rest()); break;
                case "back": OnLoop(() => { if (PopupExtensions.Shown.LastOrDefault() is Popup popup) popup.Close(); else Host.Back(); }); break;
                case "sleep": OnLoop(Host.Sleep); break;
                case "resume": OnLoop(Host.Resume); break;
                case "push": Push(command.Trim()[4..].Trim()); break;
                default: throw new InvalidOperationException("Unknown command: " + parts[0]);
            }
            revealed.Clear();
        }

        void OnLoop(Action action, bool wait = true)
        {
            lock (Device.Opened) openedBefore = Device.Opened.Count;
            Device.Post(action);
            if (wait) WaitIdle();
        }

        /// <summary>Taps the item; without waiting, what shows only for a moment can be watched for.</summary>
        public void Tap(ScreenItem item, bool wait = true) => OnLoop(() =>
        {
            switch (item.Target)
            {
                case SwipeItem swipeItem:
                    ((Microsoft.Maui.Controls.ISwipeItem)swipeItem).OnInvoked();
                    break;
                // SendClicked stands for the whole touch. Pressed and Released, which a real press
                // raises before Clicked, are never raised here.
                case Button button:
                    ((IButtonController)button).SendClicked();
                    break;
                // Only the Command of each TapGestureRecognizer runs, and only when CanExecute
                // allows. The recognizer's Tapped event, which a real tap also raises, is not
                // raised.
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        if (tap.Command?.CanExecute(tap.CommandParameter) ?? false)
                            tap.Command.Execute(tap.CommandParameter);
                    break;
            }
        }, wait);

        public void Tap(string text) => Tap(Find(text));

        /// <summary>Focuses the field, replaces its text, and leaves it.</summary>
        public void Type(ScreenItem item, string text) => Edit(item, (InputView input) => input.Text = text);

        /// <summary>Focuses the view, changes it, and leaves it, as a user's edit does.</summary>
        void Edit<T>(ScreenItem item, Action<T> change) where T : View => OnLoop(() =>
        {
            var view = (T)item.Target;
            ((IView)view).IsFocused = true;
            change(view);
            ((IView)view).IsFocused = false;
        });

        void Swipe(ScreenItem item)
        {
            // A swipe here moves nothing in the app and raises none of SwipeView's swipe events.
            // It only marks the row so that Render lists its LeftItems, and Run returns before
            // clearing that mark, so the mark lasts until the next other command.
            if (item.Target is SwipeView { BindingContext: not null } swipe)
                revealed.Add(swipe.BindingContext);
        }

        public void Check(ScreenItem item) => OnLoop(() =>
        {
            if (item.Target is CheckBox box) box.IsChecked = !box.IsChecked;
            if (item.Target is Switch toggle) toggle.IsToggled = !toggle.IsToggled;
        });

        void Pick(ScreenItem item, string choice) => OnLoop(() =>
        {
            var picker = (Picker)item.Target;
            // A choice that is not exactly one of Items gives index -1, which clears the
            // selection, whereas a real user can only choose a listed item.
            picker.SelectedIndex = picker.Items.IndexOf(choice);
        });

        public void SetDate(ScreenItem item, DateTime date) => Edit(item, (DatePicker picker) => picker.Date = date);

        void SetTime(ScreenItem item, TimeSpan time) => Edit(item, (TimePicker picker) => picker.Time = time);

        /// <summary>One stroke on a signature pad, through the given points ("x,y x,y ...").</summary>
        public void Draw(ScreenItem item, string points) => OnLoop(() =>
        {
            // The stroke arrives all at once by being added to Lines. The toolkit's
            // DrawingLineCompleted event and command, which a finished real stroke raises, are not
            // raised.
            var line = new DrawingLine();
            foreach (var p in points.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var xy = p.Split(',');
                line.Points.Add(new PointF(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
            }
            ((DrawingView)item.Target).Lines.Add(line);
        });

        /// <summary>Answers the oldest question: a choice's number or text, typed text, or a file path.</summary>
        public void Answer(string reply)
        {
            var question = Question ?? throw new InvalidOperationException("No question is waiting.\n" + Render());
            if (int.TryParse(reply, out int n) && n >= 1 && n <= question.Choices.Count && question.Kind != "prompt")
                reply = question.Choices[n - 1];
            question.Answer(reply);
            WaitIdle();
        }

        /// <summary>A push message arrives (see Firebase.Messaging.FirebaseMessaging.Deliver).</summary>
        public void Push(string json)
        {
            Firebase.Messaging.FirebaseMessaging.Deliver(json);
            WaitIdle();
        }
    }
}
