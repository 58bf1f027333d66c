/*
 * Sends log messages and a stored crash report through App.Client. When an unhandled exception
 * reaches the handler, it writes a crash report file. That file outlives the process, and
 * LogCrashReportAsync sends it and then deletes it once a client exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Veltelio.UnityWebService.Client;

namespace JalreNor
{
    /// <summary>
    /// Telemetry to the server through the logged-in client, and the crash report: an unhandled
    /// exception is written to a file, which the next session sends.
    /// </summary>
    public static class LoggingManager
    {
        private static string CrashReportPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CrashReport.log");

        public static async Task LogCrashReportAsync()
        {
            if (App.Client == null || !File.Exists(CrashReportPath))
            {
                return;
            }

            var report = File.ReadAllText(CrashReportPath);
            await App.Client.CreateTraceTelemetryAsync("Crash", report, TraceSeverity.Error).ConfigureAwait(false);
            // The file is deleted only after the send completes. If the send throws, the report
            // stays on disk for a later call.
            File.Delete(CrashReportPath);
        }

        public static void SendTelemetryMessage(string title, string message)
        {
            BackLog.AddBackLogInfo(title + ": " + message);
            // The send is not awaited. With no client, only the back log records the message.
            _ = App.Client?.CreateEventTelemetryAsync(title, message);
        }

        public static void SendTelemetry(string title, Dictionary<string, string> properties)
        {
            // A dictionary of a to 1 and b to 2 becomes the message "a: 1, b: 2".
            SendTelemetryMessage(title, string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)));
        }

        public static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            BackLog.AddBackLogError("Unhandled exception: " + e.ExceptionObject);
            File.WriteAllText(CrashReportPath, e.ExceptionObject.ToString());
        }
    }
}
