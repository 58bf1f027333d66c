using System;
using System.Collections.Generic;
using System.IO;
using Veltelio.ControllerLogger;

namespace JalreNor
{
    /// <summary>
    /// The app's log: the latest lines in memory for the logging page, every line also appended to
    /// PanelDevice.log. Debug lines are kept only while debug logging is on. An instance is the
    /// library's logger for a controller link.
    /// </summary>
    public class BackLog : IControllerLogger
    {
        private const int MaxLines = 1000;

        private static bool _isDebugLogEnabled;

        private static readonly List<string> Lines = new List<string>();

        /// <summary>
        /// A copy of the lines in memory, oldest first, so it may be read while lines are added.
        /// </summary>
        public static List<string> BackLogList
        {
            get
            {
                lock (Lines)
                {
                    return new List<string>(Lines);
                }
            }
        }

        public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "PanelDevice.log");

        public static bool GetDebugLogEnabled()
        {
            return _isDebugLogEnabled;
        }

        public static void SetDebugLogEnabled(bool isEnabled)
        {
            _isDebugLogEnabled = isEnabled;
        }

        public static void AddBackLogInfo(string message)
        {
            Add("INFO", message);
        }

        public static void AddBackLogWarning(string message)
        {
            Add("WARNING", message);
        }

        public static void AddBackLogError(string message)
        {
            Add("ERROR", message);
        }

        public static void AddBackLogDebug(string message)
        {
            if (_isDebugLogEnabled)
            {
                Add("DEBUG", message);
            }
        }

        /// <summary>
        /// The name the Android head calls for a debug line.
        /// </summary>
        public static void AddDebugBackLog(string message)
        {
            AddBackLogDebug(message);
        }

        private static void Add(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level}: {message}";
            lock (Lines)
            {
                Lines.Add(line);
                if (Lines.Count > MaxLines)
                {
                    Lines.RemoveAt(0);
                }

                try
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        public void LogMessage(string message)
        {
            AddBackLogInfo(message);
        }

        public void LogInfo(string message)
        {
            AddBackLogInfo(message);
        }

        public void LogError(string message)
        {
            AddBackLogError(message);
        }

        public void LogWarning(string message)
        {
            AddBackLogWarning(message);
        }

        public void LogDebug(string message)
        {
            AddBackLogDebug(message);
        }

        public void LogException(Exception ex, string message)
        {
            AddBackLogError(message + " " + ex);
        }
    }
}
