/*
 * Runs a caller's async job in a thread-pool loop that waits one period after each run ends. Runs
 * never overlap, so the time between starts is the period plus the run's own duration. Start
 * launches the loop, and Dispose cancels the shared token, which ends any pending delay at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalreNor
{
    /// <summary>
    /// Runs a job every period until disposed, the first time at once when runNow is set. A failing
    /// run is logged and the next one still comes.
    /// </summary>
    public class Iterator : IDisposable
    {
        private readonly Func<Task> _work;
        private readonly TimeSpan _period;
        private readonly bool _runNow;
        /// <summary>
        /// Start and Dispose share this source. Start must be called before Dispose, because
        /// reading Token after disposal throws.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public Iterator(Func<Task> work, TimeSpan period, bool runNow)
        {
            _work = work;
            _period = period;
            _runNow = runNow;
        }

        public void Start()
        {
            var token = _cancellationTokenSource.Token;
            Task.Run(async () =>
            {
                try
                {
                    if (!_runNow)
                    {
                        await Task.Delay(_period, token).ConfigureAwait(false);
                    }

                    // The job itself receives no token, so a run in progress finishes before the
                    // loop sees the cancellation.
                    while (!token.IsCancellationRequested)
                    {
                        try
                        {
                            await _work().ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            BackLog.AddBackLogError("Iterator: " + e.Message);
                        }

                        await Task.Delay(_period, token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
    }
}
