// Stand-in for Java.IO (Mono.Android): File, and the readers and writers the head puts around a
// process's streams.
using System.IO;
using System.Text;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            // Path.GetFullPath also removes "." and ".." segments, unlike Java's getAbsolutePath,
            // which only puts the working directory in front of a relative path.
            AbsolutePath = Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }
    }

    public class InputStreamReader : Java.Lang.Object
    {
        public InputStreamReader(Stream @in)
        {
            Text = new StreamReader(@in, new UTF8Encoding(false));
        }

        internal TextReader Text { get; }
    }

    public class BufferedReader : Java.Lang.Object
    {
        readonly TextReader _reader;

        public BufferedReader(InputStreamReader @in)
        {
            _reader = @in.Text;
        }

        /// <summary>
        /// Reads up to cbuf.Length characters; -1 at the end of the stream.
        /// </summary>
        public int Read(char[] cbuf)
        {
            int read = _reader.Read(cbuf, 0, cbuf.Length);
            return read == 0 && cbuf.Length > 0 ? -1 : read;
        }

        public void Close()
        {
            _reader.Dispose();
        }
    }

    public class OutputStreamWriter : Java.Lang.Object
    {
        public OutputStreamWriter(Stream @out)
        {
            Text = new StreamWriter(@out, new UTF8Encoding(false));
        }

        internal TextWriter Text { get; }
    }

    public class BufferedWriter : Java.Lang.Object
    {
        readonly TextWriter _writer;

        public BufferedWriter(OutputStreamWriter @out)
        {
            _writer = @out.Text;
        }

        public void Write(char[] cbuf)
        {
            _writer.Write(cbuf);
        }

        public void Flush()
        {
            _writer.Flush();
        }

        public void Close()
        {
            _writer.Dispose();
        }
    }
}
