/*
 * Merges repeated requests to run one async job into at most one running and one pending
 * execution. Poke claims the pending slot, _stage1, under _lock and returns at once if the slot is
 * already taken. Otherwise it starts a background runner that queues on the _stage2 semaphore, so
 * only one run of the job executes at a time. With a delay set, each run first waits until that
 * spacing, optionally randomized, has passed since the previous completion. PokeAndWait adds a
 * completion source that a following run completes, and it cancels any pending delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    public class DoubleAsyncTask
    {
        /// <summary>
        /// When true, the pending slot is freed as soon as a runner holds the semaphore, so a Poke
        /// during a run schedules one more run. When false, the slot is freed only after the run
        /// ends.
        /// </summary>
        public bool Queue { get; set; } = true;

        /// <summary>
        /// Static, so a single handler receives exceptions from the jobs of every instance. When it
        /// is unset, those exceptions are swallowed.
        /// </summary>
        public static Action<Exception> ExceptionHandler;

        private Func<Task> _task;
        private TimeSpan? _delayTime;
        private TaskDelay _delay;

        private DateTime? _lastCompletionTime;

        private readonly object _lock = new object();
        /// <summary>
        /// Poke stores the current operation id here and returns early while the field is non-null.
        /// </summary>
        private volatile string _stage1;
        /// <summary>
        /// A semaphore with one slot, so only one run of the job executes at a time. GetSyncLock
        /// and ReleaseSyncLock let outside code hold it to keep runs from starting.
        /// </summary>
        private readonly SemaphoreSlim _stage2 = new SemaphoreSlim(1, 1);

        private readonly uint _randomDelayPercent;
        /// <summary>
        /// Guarded by locking the list. A run takes every entry present just before the job starts
        /// and completes them when the job ends, whether it succeeds or fails.
        /// </summary>
        private readonly List<TaskCompletionSource<bool>> _waiters = new List<TaskCompletionSource<bool>>();

        public DoubleAsyncTask()
        {
        }

        public DoubleAsyncTask(Func<Task> task)
        {
            _task = task;
        }

        public DoubleAsyncTask(Func<Task> task, TimeSpan delay, uint randomDelayPercent = 0) : this(task)
        {
            if (randomDelayPercent > 100)
            {
                throw new ArgumentException(string.Format("Random Delay Percent must be 0<=randomDelayPercent<=100 ({0})", randomDelayPercent));
            }

            _delayTime = delay;
            _randomDelayPercent = randomDelayPercent;
        }

        public async Task PokeAndWait()
        {
            var tcs = new TaskCompletionSource<bool>();
            lock (_waiters)
            {
                _waiters.Add(tcs);
            }

            // A cancelled delay ends its wait at once, and the next run then builds no delay, so
            // the waiter is not held back by the spacing.
            CancelDelay();
            
            Poke();

            await tcs.Task;
        }

        public void CancelDelay()
        {
            lock (_lock)
            {
                _delay?.Cancel();
            }
        }

        public void Poke()
        {
            if (_task == null)
            {
                // Poke needs a job, given either to the constructor or to SetTask.
                throw new NullReferenceException("DoubleAsyncTask not initialized");
            }

            lock (_lock)
            {
                // already awatiting processing
                if (_stage1 != null)
                {
                    return;
                }

                _stage1 = OperationContext.OperationContext.OperationId;
            }

            // Passing false means the caller's operation id is not carried into the runner.
            AsyncHelper.RunBackgroundTask(
                async () =>
                {
                    await _stage2.WaitAsync(); // queue up callers

                    // Read once, so the same mode decides both where _stage1 is cleared and the
                    // finally block, even if Queue changes during the run.
                    var clearStage1BeforeRun = Queue;

                    // A delay is built only after a first completion, and only if the previous
                    // delay was not cancelled. Example: with a 10 s delay and the last completion
                    // 4 s ago, the run waits about 6 s.
                    lock (_lock)
                    {
                        // setup new (canceleable) lastrun
                        _delay = _delayTime.HasValue && _lastCompletionTime.HasValue && _delay?.IsCanceled != true
                            ? new TaskDelay(_lastCompletionTime.Value, _delayTime.Value, _randomDelayPercent)
                            : null;


                        //when non-Queuing semantics (prioritizes only one caller over all others), allow other calls to enter again after setting _delay
                        if (clearStage1BeforeRun)
                        {
                            _stage1 = null;
                        }
                    }

                    try
                    {
                        // while in stage2
                        // call must respect delaytime

                        if (_delay != null)
                        {
                            await _delay.Run();
                        }

                        List<TaskCompletionSource<bool>> waiters;

                        lock (_waiters)
                        {
                            // The snapshot is taken after the delay, so waiters that arrived
                            // during the wait are completed by this run.
                            waiters = _waiters.ToList();
                            _waiters.Clear();
                        }

                        try
                        {
                            await _task();
                        }
                        finally
                        {
                            foreach (var waiter in waiters)
                            {
                                waiter.TrySetResult(true); //can already be set by cancel
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions from the delay or the job stop here. Any collected waiters
                        // were already completed by the inner finally.
                        ExceptionHandler?.Invoke(e);
                    }
                    finally
                    {
                        //success or not

                        lock (_lock)
                        {
                            // Recorded on failure too, so the next delay is measured from the end
                            // of this attempt.
                            _lastCompletionTime = DateTime.UtcNow;

                            if (!clearStage1BeforeRun)
                            {
                                _stage1 = null;
                            }
                        }

                        // Released last, after the completion time is recorded, so the next queued
                        // runner measures its delay from this run.
                        _stage2.Release();
                    }
                }, false
            );
        }

        public void SetTask(Func<Task> task, TimeSpan? delay = null)
        {
            _task = task;
            if (delay.HasValue)
            {
                // A null delay keeps the existing delay time rather than clearing it.
                _delayTime = delay.Value;
            }
        }

        public bool HasTask => _task != null;

        public void GetSyncLock()
        {
            // Blocks the calling thread until no run holds the semaphore. It must be paired with
            // ReleaseSyncLock, because runners wait while it is held.
            _stage2.Wait();
        }

        public void ReleaseSyncLock()
        {
            _stage2.Release();
        }

        private class TaskDelay
        {
            private readonly DateTime _lastTime;
            private readonly TimeSpan _delayTime;
            private readonly uint _randomPercent;

            // ReSharper disable once InconsistentNaming
            private static readonly Random RandomGenerator = new Random();
            private readonly CancellationTokenSource _cancel; //in order to have IsCanceled

            public TaskDelay(DateTime lastTime, TimeSpan delayTime, uint randomPercent)
            {
                _lastTime = lastTime;
                _delayTime = delayTime;
                _randomPercent = randomPercent;
                _cancel = new CancellationTokenSource();
            }

            public async Task Run()
            {
                // Spacing left since the previous completion: finished at T with a 10 s delay, and
                // now at T+4 s, gives 6000 ms.
                var timeLeftInMs = (_lastTime.Add(_delayTime) - DateTime.UtcNow).TotalMilliseconds;

                if (timeLeftInMs <= 0)
                {
                    return; // timeLeft passed; all good
                }

                try
                {
                    // Spreads the wait around the time left: 6000 ms at 20 percent gives a wait
                    // between 4800 and 7199 ms.
                    await Task.Delay(RandomGenerator.NextPercent((int)timeLeftInMs, _randomPercent), _cancel.Token);
                }
                catch (TaskCanceledException)
                {
                    //if we cancel, then TaskDelay is already done since _delay will be null
                }
            }

            public void Cancel()
            {
                _cancel.Cancel();
            }

            public bool IsCanceled => _cancel.IsCancellationRequested;
        }
    }
}
