using System;
using System.Threading.Tasks;

namespace JalreNor
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Awaits a server operation; a failure is written to the back log and rethrown as it is.
        /// </summary>
        public static async Task ExecuteAsyncOperation(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                BackLog.AddBackLogDebug("Operation failed: " + e.Message);
                throw;
            }
        }

        public static async Task<T> ExecuteAsyncOperation<T>(this Task<T> task)
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                BackLog.AddBackLogDebug("Operation failed: " + e.Message);
                throw;
            }
        }
    }
}
