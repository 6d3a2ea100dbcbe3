// The phone's main (UI) thread: one loop thread that runs everything posted to it, as Android's
// main looper does. It is MAUI's dispatcher, and its synchronization context counts the async
// handlers still running, so the screen knows when the app is waiting for the user.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Phone
{
    public sealed class Loop : IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;
        int running, timers;
        long executed;
        Context context;

        /// <summary>Where exceptions thrown by posted work are reported; the loop goes on.</summary>
        public Action<Exception>? Error { get; set; }

        public Loop()
        {
            context = new Context(this);
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>How many posted actions have run so far.</summary>
        public long Executed => Interlocked.Read(ref executed);

        /// <summary>Nothing queued or running, and no async handler waiting, unless the user has a question to answer.</summary>
        public bool IsIdle => queue.Count == 0 && running == 0 && timers == 0 && (context.Operations <= 0 || Device.WaitingOnUser > 0);

        void Run()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                if (SynchronizationContext.Current != context)
                    SynchronizationContext.SetSynchronizationContext(context);
                Interlocked.Increment(ref running);
                try { action(); }
                catch (Exception e) { Error?.Invoke(e); }
                finally { Interlocked.Decrement(ref running); Interlocked.Increment(ref executed); }
            }
        }

        /// <summary>A new phone: handlers of the previous app that still run or wait no longer count.</summary>
        public void Forget() => context = new Context(this);

        public void Post(Action action) => queue.Add(action);

        /// <summary>Runs the function on the loop and waits for it, from any thread.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default!;
            Exception? error = null;
            using var done = new ManualResetEventSlim();
            queue.Add(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
            return result;
        }

        // IDispatcher / IDispatcherProvider

        public bool IsDispatchRequired => !IsMainThread;

        public bool Dispatch(Action action) { Post(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Interlocked.Increment(ref timers);
            Task.Delay(delay).ContinueWith(_ => Post(() => { Interlocked.Decrement(ref timers); action(); }));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        public IDispatcher? GetForCurrentThread() => this;

        /// <summary>The main thread's synchronization context; one per app started.</summary>
        sealed class Context(Loop loop) : SynchronizationContext
        {
            int operations;

            public int Operations => Volatile.Read(ref operations);

            public override void Post(SendOrPostCallback d, object? state) => loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object? state) => loop.Invoke(() => { d(state); return 0; });

            public override void OperationStarted() => Interlocked.Increment(ref operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class Timer(Loop loop) : IDispatcherTimer
        {
            System.Threading.Timer? timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                timer = new System.Threading.Timer(_ => loop.Post(() =>
                {
                    if (!IsRunning) return;
                    if (!IsRepeating) Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
