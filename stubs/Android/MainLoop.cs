// Stand-in for Android's main thread: one loop runs UI work and async continuations, one at a time,
// on the thread that started it (the phone's).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly Thread thread = Thread.CurrentThread;
        int runningHandlers;

        public static new MainLoop Current { get; private set; }

        /// <summary>Runs after each piece of work, as Android's renderers catch up with the views.</summary>
        public event Action Ran;

        public static MainLoop Start()
        {
            Current = new MainLoop();
            SetSynchronizationContext(Current);
            return Current;
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { d(state); done.Set(); });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Work off the main thread whose answer the app awaits (the network, Google Play): it counts
        /// as running until its answer is back, as an async void handler counts until it ends.
        /// </summary>
        public static async Task<T> Background<T>(Func<T> work)
        {
            var loop = Current;
            loop?.OperationStarted();
            try
            {
                return await Task.Run(work);
            }
            finally
            {
                loop?.OperationCompleted();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref runningHandlers);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref runningHandlers);
            lock (queue)
                Monitor.PulseAll(queue);
        }

        /// <summary>
        /// Runs the action on the main thread, then all it leads to until the app is idle: nothing
        /// queued and nothing still running, unless the app waits for the person (ten seconds at most).
        /// </summary>
        public void Run(Action action, Func<bool> waitsForPerson)
        {
            Post(action);
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        if (runningHandlers <= 0 || waitsForPerson() || clock.Elapsed > TimeSpan.FromSeconds(10))
                            return;
                        Monitor.Wait(queue, 50);
                    }
                    next = queue.Dequeue();
                }
                next();
                Ran?.Invoke();
            }
        }
    }
}
