using System;
using System.Threading;
using System.Threading.Tasks;
using Veltelio.Util.OperationContext;

namespace Veltelio.Util
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Fire and forget: nothing observes the task, so exceptions from the action are not
        /// returned to the caller.
        /// </summary>
        public static void RunBackgroundTask(Action action, bool keepOperationId)
        {
            // Captured on the calling thread, because the background task runs without the
            // caller's operation context. It is restored only while the action runs.
            var operationId = keepOperationId ? OperationContext.OperationContext.OperationId : null;

            Task.Run(async () =>
            {
                await Task.Yield();
                using (new DisposableOperationId(operationId))
                    action();
            });
        }

        /// <summary>
        /// TaskScheduler.Default is set explicitly so StartNew never inherits the caller's
        /// TaskScheduler.Current. GetAwaiter().GetResult() in RunSync rethrows the original
        /// exception, not an AggregateException.
        /// </summary>
        private static readonly TaskFactory MyTaskFactory = new TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        /// <summary>
        /// Calls runs a async func asynchrounsly and waits for the reuslt in synchrounus manner. This is a replacement for .Result
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
            // This indirection is carefully constructed to make sure that at this point after the indirect call 
            // the current thread can no longer be affected by the originating Context, 
            // The danger is to introduce a deadlock here if we were to Unwrap or something earlier
            // described here https://msdn.microsoft.com/en-us/library/jj155758.aspx
            => MyTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        /// <summary>
        /// Calls runs a async func asynchrounsly and waits for the reuslt in synchrounus manner. This is a replacement for .Result
        /// </summary>
        public static void RunSync(Func<Task> func)
            // This indirection is carefully constructed to make sure that at this point after the indirect call 
            // the current thread can no longer be affected by the originating Context, 
            // The danger is to introduce a deadlock here if we were to Unwrap or something earlier
            // described here https://msdn.microsoft.com/en-us/library/jj155758.aspx
            => MyTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
    }
}
