using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veltelio.Util.OperationContext;

namespace Veltelio.Util
{
    /// <summary>
    /// Creates an object that performs an action using Task.Run and can wait a short delay between actions and prevent multiple actions from running at the same time.
    /// </summary>
    public class DoubleAsyncTask
    {
        /// <summary>
        /// Guards _stage1, _delay and _lastCompletionTime; _waiters has its own lock so waiter
        /// registration never contends with the delay state.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Only one run of the task is ever inside stage 2 at a time; GetSyncLock takes the same
        /// semaphore to hold runs off.
        /// </summary>
        private readonly SemaphoreSlim _stage2 = new SemaphoreSlim(1,1);
        private readonly List<TaskCompletionSource<bool>> _waiters = new List<TaskCompletionSource<bool>>();
        private Func<Task> _task;
        private TimeSpan? _delayTime;
        private TaskDelay _delay;
        private DateTime? _lastCompletionTime;
        private readonly uint _randomDelayPercent;
        public bool Queue { get; set; } = true;
        public static Action<Exception> ExceptionHandler;
        /// <summary>
        /// Non-null while a run is pending or executing; holds the operation id of the poke that
        /// claimed it.
        /// </summary>
        private volatile string _stage1;

        /// <summary>
        /// Create the DoubleAsyncTask without setting the task - for situations where the task isn't known at construction - SetTask must be called
        /// </summary>
        public DoubleAsyncTask() { }

        public DoubleAsyncTask(Func<Task> task) { _task = task; }

        /// <summary>
        /// Create the DoubleAsyncTask with a task and delay
        /// </summary>
        /// <param name="task"></param>
        /// <param name="delay"></param>
        /// <param name="randomDelayPercent"></param>
        public DoubleAsyncTask(Func<Task> task, TimeSpan delay, uint randomDelayPercent = 0) : this(task)
        {
            if (randomDelayPercent > 100) {
                throw new ArgumentException($"Random Delay Percent must be 0<=randomDelayPercent<=100 ({randomDelayPercent})");
            }
            _delayTime = delay;
            _randomDelayPercent = randomDelayPercent;
        }

        /// <summary>
        /// Calls Poke (see below) and waits until the task has completed.
        /// </summary>
        /// <returns></returns>
        public async Task PokeAndWait()
        {
            // Registered before Poke so the run that picks it up completes it; a waiter added
            // after the list is snapshotted waits for the next run.
            var waiter = new TaskCompletionSource<bool>();
            lock (_waiters) {
                _waiters.Add(waiter);
            }

            // Cancelling first means the caller is not held for the spacing delay.
            CancelDelay();
            Poke();
            await waiter.Task;
        }

        /// <summary>
        /// Cancel the delay if one is running. If the delay cannot be cancelled, the task will be run it will finish.
        /// </summary>
        public void CancelDelay()
        {
            lock (_lock) {
                _delay?.Cancel();
            }
        }

        /// <summary>
        /// Poke this DoubleAsyncTask.
        /// If the task is not already executing, the task will be run.
        /// If the task is already executing or waiting for something, it will run once that has finished.
        /// If Queue is true and multiple tasks are waiting immediately, only the the first task started and one other other task will run. The others will be ignored entirely.
        ///       In this mode, this is analogous to using a fixed buffer to store the queue, however since the tasks being queued are all the same task, the queue needs only 1 elment.
        /// If Queue is false, then other pokes to the task will be ignored as long as the task is waiting for something or currently running.
        ///       This is more like a situation where an event dictates that when the event is over, start/restart the task.
        /// </summary>
        public void Poke()
        {
            //Stage 1 is a test to see if the task is already running or waiting to run.
            //the operation context is kept in stage 1
            if (_task == null) {
                throw new NullReferenceException("DoubleAsyncTask not initialized");
            }

            lock(_lock) {
                // A second poke while one is claimed is dropped, which is what bounds the queue.
                if (_stage1 != null) {
                    //The task is currently running or waiting to run.
                    return;
                }

                _stage1 = Veltelio.Util.OperationContext.OperationContext.OperationId;
            }

            const bool fireAndForget = false;

            //Stage 2 contains the main actions of this class - Waiting on the n timer, running the task, and 
            AsyncHelper.RunBackgroundTask(async () => {
                //Stage 2 implements the quee properly, it makes it so if we have to run, we wait until the max delay time
                //to run instead of just running immediately again.
                await _stage2.WaitAsync();

                // Captured once so the finally block clears stage 1 by the same rule even if Queue
                // changes during the run.
                var clearStage1BeforeRun = Queue;
                lock (_lock) {
                    // No delay on the first run, when no delay time is set, or when the previous
                    // delay was cancelled, so a cancel also skips the next spacing.
                    _delay = _delayTime.HasValue && _lastCompletionTime.HasValue && !(_delay?.IsCanceled ?? false)
                        ? new TaskDelay(_lastCompletionTime.Value, _delayTime.Value, _randomDelayPercent)
                        : null;

                    if (clearStage1BeforeRun) {
                        // In queue mode stage 1 reopens now, so one more poke can wait on the
                        // semaphore while this run goes ahead.
                        _stage1 = null;
                    }
                }

                //Note that the delay is inside of the banner of Stage 1 and Stage 2, so stages 1 and 2 keep their 
                //function of being queues, while the delay causes them to be slowed down if the task is continually run.
                try {
                    if (_delay != null) {
                        await _delay.Run();
                    }

                    List<TaskCompletionSource<bool>> waiters;
                    lock (_waiters) {
                        // Snapshot before the task so waiters that arrive during the run are left
                        // for a later run.
                        waiters = _waiters.ToList();
                        _waiters.Clear();
                    }

                    await _task();

                    // Waiters are only completed on success; if the task throws they stay
                    // unfinished until a later run succeeds.
                    foreach (var waiter in waiters) {
                        waiter.TrySetResult(true);
                    }
                }
                catch (Exception e) {
                    // Exceptions are swallowed here when no handler is set.
                    ExceptionHandler?.Invoke(e);
                }
                finally {
                    lock (_lock) {
                        // Set even on failure, so the next run is still spaced from this one.
                        _lastCompletionTime = DateTime.UtcNow;
                        if (!clearStage1BeforeRun) {
                            // In non-queue mode pokes stay ignored until the run has fully
                            // finished.
                            _stage1 = null;
                        }
                    }
                    _stage2.Release();
                }
            }, fireAndForget);
        }

        public void SetTask(Func<Task> task, TimeSpan? delay  = null)
        {
            _task = task;
            if (delay != null) {
                _delayTime = delay;
            }
        }

        /// <summary>
        /// True if the DoubleAsyncTask was created with a task, or the task as set with SetTask. Otherwise False.
        /// </summary>
        public bool HasTask => _task != null;

        /// <summary>
        /// Blocks until no run is in progress and holds off new runs; must be paired with
        /// ReleaseSyncLock.
        /// </summary>
        public void GetSyncLock()
        {
            _stage2.Wait();
        }

        public void ReleaseSyncLock()
        {
            _stage2.Release();
        }

        private class TaskDelay
        {
            private static readonly Random RandomGenerator = new Random();
            private readonly DateTime _lastTime;
            private readonly TimeSpan _delayTime;
            private readonly uint _randomPercent;
            private readonly CancellationTokenSource _cancel;

            public TaskDelay(DateTime lastTime, TimeSpan delayTime, uint randomPercent)
            {
                _lastTime = lastTime;
                _delayTime = delayTime;
                _randomPercent = randomPercent;
                _cancel = new CancellationTokenSource();
            }

            public async Task Run()
            {
                //If the current time is less than the minimum task run, wait until then to run the actual task.
                var waitUntilTimeMilliseconds = (_lastTime.Add(_delayTime) - DateTime.UtcNow).TotalMilliseconds;

                if (waitUntilTimeMilliseconds > 0) {
                    try {
                        // The remaining wait is truncated to whole milliseconds and then varied;
                        // e.g. 1000 ms at 10 percent gives 900 to 1099 ms.
                        await Task.Delay(RandomGenerator.NextPercent((int)waitUntilTimeMilliseconds, _randomPercent),
                                         _cancel.Token);
                    }
                    catch (TaskCanceledException) { }
                }
            }

            public void Cancel() { _cancel.Cancel(); }
            public bool IsCanceled => _cancel.IsCancellationRequested;
        }
    }
}
