/*
 * Runs an async function or action and discards any exception; a null delegate does nothing.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    public static class NoExceptions
    {
        public static async Task Run(Func<Task> func)
        {
            if (func == null) { return; }
            try {
                // Awaiting inside the try also catches faults of the returned task.
                await func();
            }
            catch { }
        }

        public static void Run(Action action)
        {
            try {
                action?.Invoke();
            }
            catch { }
        }
    }
}
