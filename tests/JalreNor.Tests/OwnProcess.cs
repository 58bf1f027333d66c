using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// Runs a panel scenario in a process of its own, started from this test assembly: the app
    /// keeps working in the background after a scenario (setup's discovery, its periodic jobs),
    /// and static state such as Application.Current belongs to the process.
    /// </summary>
    internal static class OwnProcess
    {
        public static async Task RunAsync(Func<Task> scenario, int seconds = 180)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(Assembly.GetExecutingAssembly().Location);
            start.ArgumentList.Add(scenario.Method.DeclaringType.FullName);
            start.ArgumentList.Add(scenario.Method.Name);

            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                var exited = await Task.WhenAny(process.WaitForExitAsync(), Task.Delay(TimeSpan.FromSeconds(seconds)));
                if (!process.HasExited)
                {
                    process.Kill(true);
                }
                Assert.True(process.HasExited && process.ExitCode == 0, scenario.Method.Name + " failed:\n" + await error + "\n" + await output);
            }
        }
    }

    internal static class Program
    {
        /// <summary>
        /// "JalreNor.Tests.dll Type Method": runs that static scenario in this process; exit code 0
        /// when it passes.
        /// </summary>
        public static int Main(string[] args)
        {
            BackLog.SetDebugLogEnabled(true);
            try
            {
                var scenario = typeof(Program).Assembly.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                ((Task)scenario.Invoke(null, null)).GetAwaiter().GetResult();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Console.Error.WriteLine("Back log:\n" + string.Join("\n", BackLog.BackLogList.ToArray()));
                return 1;
            }
        }
    }
}
