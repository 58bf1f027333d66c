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
        static long _sequence;
        static bool _quit;

        /// <summary>
        /// True on the thread that pumps the loop, and everywhere before any thread does.
        /// </summary>
        public static bool IsMainThread => _thread == null || _thread == Thread.CurrentThread;

        /// <summary>
        /// Makes the calling thread the main thread and gives it a SynchronizationContext that posts
        /// here, so awaits in UI code come back to it. Run and RunPending call it when needed.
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
                var message = new Message(Clock.Elapsed + delay, ++_sequence, action);
                int index = Queue.FindIndex(m => m.Due > message.Due);
                Queue.Insert(index < 0 ? Queue.Count : index, message);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>
        /// Runs the actions that are due now, in order; actions they post wait for the next call.
        /// An exception thrown by an action comes out here, as a crash on the UI thread would.
        /// </summary>
        public static int RunPending()
        {
            Prepare();
            long last;
            lock (Gate)
            {
                last = _sequence;
            }
            int count = 0;
            while (TryTake(last, out Message message))
            {
                message.Action();
                count++;
            }
            return count;
        }

        /// <summary>
        /// Runs actions as they fall due until Quit is called.
        /// </summary>
        public static void Run()
        {
            RunUntil(() => false, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Runs actions as they fall due until the condition holds (checked after each action),
        /// Quit is called or the timeout passes. Returns whether the condition held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            Prepare();
            var end = timeout == Timeout.InfiniteTimeSpan ? TimeSpan.MaxValue : Clock.Elapsed + timeout;
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                Message message;
                lock (Gate)
                {
                    while (true)
                    {
                        if (_quit)
                        {
                            _quit = false;
                            return condition();
                        }
                        var now = Clock.Elapsed;
                        if (now >= end)
                        {
                            return condition();
                        }
                        if (Queue.Count > 0 && Queue[0].Due <= now)
                        {
                            message = Queue[0];
                            Queue.RemoveAt(0);
                            break;
                        }
                        var wake = Queue.Count > 0 && Queue[0].Due < end ? Queue[0].Due : end;
                        var wait = wake - now;
                        Monitor.Wait(Gate, wait > TimeSpan.FromMilliseconds(int.MaxValue) ? Timeout.InfiniteTimeSpan : wait);
                    }
                }
                message.Action();
            }
        }

        /// <summary>
        /// Makes Run or RunUntil return after the action in progress.
        /// </summary>
        public static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        static bool TryTake(long last, out Message message)
        {
            lock (Gate)
            {
                var now = Clock.Elapsed;
                int index = Queue.FindIndex(m => m.Due <= now && m.Sequence <= last);
                if (index < 0)
                {
                    message = null;
                    return false;
                }
                message = Queue[index];
                Queue.RemoveAt(index);
                return true;
            }
        }

        sealed class Message
        {
            public Message(TimeSpan due, long sequence, Action action)
            {
                Due = due;
                Sequence = sequence;
                Action = action;
            }

            public TimeSpan Due { get; }

            public long Sequence { get; }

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
