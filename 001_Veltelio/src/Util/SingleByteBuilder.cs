/*
 * Collects single bytes in a fixed 4096-byte array and moves it into a ByteBuilder as one chunk
 * whenever it fills, so bytes are not stored as separate arrays. Length counts every byte added
 * since the last Clear. ToArray first flushes the partly filled array. All members lock on
 * _buffer.
 */
namespace Veltelio.Util
{
    public class SingleByteBuilder
    {
        private const int BufferSize = 4096;
        private readonly ByteBuilder _bb = new ByteBuilder();
        private readonly byte[] _buffer = new byte[BufferSize];
        /// <summary>
        /// This is the next free slot in _buffer, and it stays below BufferSize between calls.
        /// </summary>
        private int _pos;
        private long _length;

        public long Length
        {
            get
            {
                lock(_buffer)
                {
                    return _length;
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        public void AddByte(params byte[] bytes)
        {
            lock(_buffer)
            {
                foreach(var b in bytes)
                {
                    _length += 1;
                    _buffer[_pos++] = b;
                    // The 4096th byte fills the array. Flush then copies all 4096 bytes out and
                    // resets _pos to 0.
                    if(_pos == BufferSize)
                    {
                        Flush();
                    }
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        public void Clear()
        {
            lock(_buffer)
            {
                _length = 0;
                _pos = 0;
                _bb.Clear();
            }
        }

        // ReSharper disable once UnusedMember.Global
        public byte[] ToArray()
        {
            lock(_buffer)
            {
                // After a flush, bytes added later start a new chunk in _bb.
                Flush();
                return _bb.ToArray();
            }
        }

        private void Flush()
        {
            // ByteBuilder.Add copies the bytes, so _buffer can be reused at once. When _pos is 0,
            // Add ignores the call.
            _bb.Add(_buffer, 0, _pos);
            _pos = 0;
        }
    }
}
