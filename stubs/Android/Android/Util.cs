// Stand-in for Android.Util.Log (Mono.Android): logcat, kept as the file logcat.txt in the stand-in
// device's DataFolder.
using System;
using System.IO;
using Android.StandIn;

namespace Android.Util
{
    public static class Log
    {
        static readonly object Gate = new object();

        public static int Debug(string tag, string msg)
        {
            return Write('D', tag, msg);
        }

        public static int Warn(string tag, string msg)
        {
            return Write('W', tag, msg);
        }

        public static int Error(string tag, string msg)
        {
            return Write('E', tag, msg);
        }

        static int Write(char priority, string tag, string msg)
        {
            var line = DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + priority + "/" + tag + ": " + msg + global::System.Environment.NewLine;
            lock (Gate)
            {
                Directory.CreateDirectory(StandInDevice.DataFolder);
                File.AppendAllText(Path.Combine(StandInDevice.DataFolder, "logcat.txt"), line);
            }
            // Counts the characters of the whole line, where Android returns the bytes written.
            return line.Length;
        }
    }
}
