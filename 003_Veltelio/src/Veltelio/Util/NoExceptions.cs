/*
 * Runs a callback and discards any exception it throws. A null callback does nothing.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    public static class NoExceptions
    {
        public async static Task Run(Func<Task> func) 
        {
            if (func == null)
            {
                return;
            }

            try
            {
                // Awaiting inside the try also swallows a fault in the returned task, not just an
                // exception thrown while starting it.
                await func();
            }
            catch
            {
            }
        }

        public static void Run(Action action)
        {
            try
            {
                if (action != null)
                {
                    action();
                }
            }
            catch
            {
            }
        }
    }
}
