/*
 * Routes named async calls through one process-wide handler instance. The base Handle just awaits
 * the call. Init lets another instance take over only if it runs before the first RunAsync,
 * because RunAsync creates the default instance and Init throws once one exists.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    public class OfflineWebServiceHandler
    {
        private static OfflineWebServiceHandler _instance;

        public static void Init(OfflineWebServiceHandler instance)
        {
            if (_instance != null)
            {
                throw new Exception("Don't initialize me twice!");
            }

            _instance = instance;
        }

        public static async Task<T> RunAsync<T>(string name, Func<Task<T>> func)
        {
            return await (_instance ?? (_instance = new OfflineWebServiceHandler())).Handle(name, func);
        }

        public virtual async Task<T> Handle<T>(string name, Func<Task<T>> func)
        {
            return await func();
        }
    }
}
