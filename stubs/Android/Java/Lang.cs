// Stand-in for Java.Lang (Mono.Android): Object, Throwable and Exception, Runtime.exec and Process
// over a real child process, StringBuffer, and System.exit.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Android.StandIn;

namespace Java.Lang
{
    /// <summary>
    /// Base of the Java-backed classes. There is no JVM: an object is its own monitor.
    /// </summary>
    public class Object : global::System.IDisposable
    {
        /// <summary>
        /// Waits on this object's monitor, which the caller must hold, as Java's wait() requires.
        /// </summary>
        public void Wait(long millis)
        {
            Monitor.Wait(this, global::System.TimeSpan.FromMilliseconds(millis));
        }

        public void Dispose()
        {
        }
    }

    public class Throwable : global::System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            Android.Util.Log.Warn("System.err", ToString());
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public static class JavaSystem
    {
        public static void Exit(int status)
        {
            global::System.Environment.Exit(status);
        }
    }

    public class Runtime : Object
    {
        static readonly Runtime Current = new Runtime();

        public static Runtime GetRuntime()
        {
            return Current;
        }

        /// <summary>
        /// Starts the program cmdarray[0] with the rest as its arguments, recorded in
        /// StandInDevice.ExecutedCommands; standard error is read and dropped. A program that
        /// cannot start throws, as Java's IOException does.
        /// </summary>
        public Process Exec(string[] cmdarray)
        {
            StandInDevice.Executed(cmdarray);
            var info = new ProcessStartInfo(cmdarray[0])
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            for (int i = 1; i < cmdarray.Length; i++)
            {
                info.ArgumentList.Add(cmdarray[i]);
            }
            global::System.Diagnostics.Process process;
            try
            {
                process = global::System.Diagnostics.Process.Start(info);
            }
            catch (global::System.ComponentModel.Win32Exception e)
            {
                throw new Exception("Cannot run program \"" + cmdarray[0] + "\": " + e.Message);
            }
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            return new Process(process);
        }
    }

    public class Process : Object
    {
        readonly global::System.Diagnostics.Process _process;

        internal Process(global::System.Diagnostics.Process process)
        {
            _process = process;
        }

        /// <summary>
        /// The process's standard output.
        /// </summary>
        public Stream InputStream => _process.StandardOutput.BaseStream;

        /// <summary>
        /// The process's standard input.
        /// </summary>
        public Stream OutputStream => _process.StandardInput.BaseStream;

        public int WaitFor()
        {
            _process.WaitForExit();
            return _process.ExitCode;
        }
    }

    public sealed class StringBuffer : Object
    {
        readonly StringBuilder _builder = new StringBuilder();

        public StringBuffer Append(char[] str, int offset, int len)
        {
            _builder.Append(str, offset, len);
            return this;
        }

        public override string ToString()
        {
            return _builder.ToString();
        }
    }
}
