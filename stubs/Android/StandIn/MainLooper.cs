// Stand-in for Android's main-thread Looper and its SynchronizationContext: a queue of posted and
// delayed actions that a host pumps on its own thread, which then counts as the UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.StandIn
{
    public static class MainLooper
    {
        static readonly object Gate = new object();
        static readonly List<Message> Queue = new List<Message>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static Thread _thread;
        static bool _quit;

        /// <summary>
        /// True on the thread that pumps the loop, and everywhere before any thread does.
        /// </summary>
        public static bool IsMainThread => _thread == null || _thread == Thread.CurrentThread;

        /// <summary>
        /// Makes the calling thread the main thread and gives it a SynchronizationContext that posts
        /// here, so awaits in UI code come back to it. Run calls it when needed.
        /// </summary>
        public static void Prepare()
        {
            lock (Gate)
            {
                if (_thread != null && _thread != Thread.CurrentThread)
                {
                    throw new InvalidOperationException("The main looper runs on another thread.");
                }
                _thread = Thread.CurrentThread;
            }
            if (!(SynchronizationContext.Current is LooperSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
            }
        }

        public static void Post(Action action)
        {
            PostDelayed(action, TimeSpan.Zero);
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            lock (Gate)
            {
                var message = new Message(Clock.Elapsed + delay, action);
                int index = Queue.FindIndex(m => m.Due > message.Due);
                Queue.Insert(index < 0 ? Queue.Count : index, message);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>
        /// Runs actions as they fall due until Quit is called. An exception thrown by an action
        /// comes out here, as a crash on the UI thread would.
        /// </summary>
        public static void Run()
        {
            Prepare();
            while (true)
            {
                Message message;
                lock (Gate)
                {
                    while (true)
                    {
                        if (_quit)
                        {
                            _quit = false;
                            return;
                        }
                        var now = Clock.Elapsed;
                        if (Queue.Count > 0 && Queue[0].Due <= now)
                        {
                            message = Queue[0];
                            Queue.RemoveAt(0);
                            break;
                        }
                        var wait = Queue.Count > 0 ? Queue[0].Due - now : Timeout.InfiniteTimeSpan;
                        Monitor.Wait(Gate, wait > TimeSpan.FromMilliseconds(int.MaxValue) ? Timeout.InfiniteTimeSpan : wait);
                    }
                }
                message.Action();
            }
        }

        /// <summary>
        /// Makes Run return after the action in progress.
        /// </summary>
        public static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        sealed class Message
        {
            public Message(TimeSpan due, Action action)
            {
                Due = due;
                Action = action;
            }

            public TimeSpan Due { get; }

            public Action Action { get; }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLooper.Post(() => d(state));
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
                    Exception error = null;
                    MainLooper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        done.Set();
                    });
                    done.Wait();
                    if (error != null)
                    {
                        throw error;
                    }
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
