/*
 * Collects bytes one at a time into a 4 KB array and moves its contents into a ByteBuilder as a
 * copied chunk whenever the array fills or ToArray is called. Every public member locks the array,
 * so the position, the count and the builder stay in step.
 */
namespace Veltelio.Util
{
    public class SingleByteBuilder
    {
        private const int BufferSize = 4 * 1024;
        private readonly ByteBuilder _bb = new ByteBuilder();

        private readonly byte[] _buffer = new byte[BufferSize];
        private int _pos;
        private long _length;

        public long Length
        {
            get
            {
                lock (_buffer)
                {
                    return _length;
                }
            }
        }

        public void AddByte(params byte[] bytes)
        {
            lock (_buffer)
            {
                foreach (var b in bytes)
                {
                    _length++;
                    _buffer[_pos++] = b;

                    if (_pos == BufferSize)
                    {
                        Flush();
                    }
                }
            }
        }

        public void Clear()
        {
            lock (_buffer)
            {
                // Resetting _pos also discards bytes not yet flushed, matching the cleared
                // builder.
                _length = 0;
                _pos = 0;
                _bb.Clear();
            }
        }

        public byte[] ToArray()
        {
            lock (_buffer)
            {
                Flush();
                return _bb.ToArray();
            }
        }

        /// <summary>
        /// Callers hold the lock. With a position of zero nothing is added, because ByteBuilder.Add
        /// ignores a zero count.
        /// </summary>
        private void Flush()
        {
            _bb.Add(_buffer, 0, _pos);
            _pos = 0;
        }
    }
}
