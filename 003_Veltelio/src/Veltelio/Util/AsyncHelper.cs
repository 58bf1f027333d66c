using System;
using System.Threading;
using System.Threading.Tasks;
using Veltelio.Util.OperationContext;

namespace Veltelio.Util
{
    /// <summary>
    /// Helpers for leaving the caller's thread and context, either fire-and-forget or by blocking
    /// until an async delegate finishes.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// The operation id is read on the calling thread, before Task.Run, so the job sees its
        /// launcher's id; with keepOperationId false it runs with a null id. The task is discarded,
        /// so exceptions from action never reach the caller.
        /// </summary>
        public static void RunBackgroundTask(Action action, bool keepOperationId)
        {
            var operationId = keepOperationId ? OperationContext.OperationContext.OperationId : null;
            Task.Run(async () =>
            {
                //prevent the mysterous deadlock Acr.UserDialogs.ProgressDialog in continuation context
                await Task.Yield();

                //task scheduler might pick up an existing thread with an OperationId. 
                //Always reset to the OperationId used to launch this task
                using (new DisposableOperationId(operationId))
                {
                    action();
                }
            });
        }

        /// <summary>
        /// The default scheduler puts func on the thread pool, so its awaits don't resume on the
        /// blocked caller's synchronization context.
        /// </summary>
        private static readonly TaskFactory MyTaskFactory = new TaskFactory(CancellationToken.None,
            TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            // Unwrap yields the inner task; GetResult blocks and rethrows its exception directly
            // rather than as an AggregateException.
            return MyTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            MyTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
