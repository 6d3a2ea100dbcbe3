// The phone's main (UI) thread: one loop thread that runs everything posted to it, as Android's
// main looper does. It is the SynchronizationContext of that thread and MAUI's dispatcher.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Phone
{
    public sealed class Loop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;
        int running, operations, timers;

        /// <summary>Where exceptions thrown by posted work are reported; the loop goes on.</summary>
        public Action<Exception>? Error { get; set; }

        public Loop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>Nothing queued or running, and no async handler waiting, unless the user has a question to answer.</summary>
        public bool IsIdle => queue.Count == 0 && running == 0 && timers == 0 && (Volatile.Read(ref operations) <= 0 || Device.WaitingOnUser > 0);

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref running);
                try { action(); }
                catch (Exception e) { Error?.Invoke(e); }
                finally { Interlocked.Decrement(ref running); }
            }
        }

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object? state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception? error = null;
            queue.Add(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        /// <summary>Runs the function on the loop and waits for it, from any thread.</summary>
        public T Invoke<T>(Func<T> func)
        {
            T result = default!;
            Send(_ => result = func(), null);
            return result;
        }

        /// <summary>A new phone: handlers of the previous app that still wait (on a dialog nobody will answer) no longer count.</summary>
        public void Forget() => Volatile.Write(ref operations, 0);

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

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
