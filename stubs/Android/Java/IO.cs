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
            AbsolutePath = Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader Text { get; }
    }

    public class InputStreamReader : Reader
    {
        readonly StreamReader _reader;

        public InputStreamReader(Stream @in)
        {
            _reader = new StreamReader(@in, new UTF8Encoding(false));
        }

        internal override TextReader Text => _reader;
    }

    public class BufferedReader : Reader
    {
        readonly TextReader _reader;

        public BufferedReader(Reader @in)
        {
            _reader = @in.Text;
        }

        internal override TextReader Text => _reader;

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

    public abstract class Writer : Java.Lang.Object
    {
        internal abstract TextWriter Text { get; }
    }

    public class OutputStreamWriter : Writer
    {
        readonly StreamWriter _writer;

        public OutputStreamWriter(Stream @out)
        {
            _writer = new StreamWriter(@out, new UTF8Encoding(false));
        }

        internal override TextWriter Text => _writer;
    }

    public class BufferedWriter : Writer
    {
        readonly TextWriter _writer;

        public BufferedWriter(Writer @out)
        {
            _writer = @out.Text;
        }

        internal override TextWriter Text => _writer;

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
