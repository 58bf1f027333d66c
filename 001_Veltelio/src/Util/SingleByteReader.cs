using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    /// <summary>
    ///   This is a special implementation of a byte reader, this is suitable for a single reader thread using
    ///   a simple blocking model.. I would not recommend it in any other cases
    /// </summary>
    public class SingleByteReader
    {
        private const int BufferSize = 4096;
        private readonly byte[] _buffer = new byte[BufferSize];
        /// <summary>
        /// Invariant: _bufferPosition &lt;= _bytesRead. Equal values mean the buffer is used up.
        /// </summary>
        private int _bufferPosition;
        private int _bytesRead;

        private readonly Func<CancellationToken, Task<int>> _readFromStream;

        public SingleByteReader(BufferedNetworkStream stream)
        {
            _readFromStream = async cancel => await stream.ReadAsync(_buffer, 0, BufferSize, cancel);
        }

        public SingleByteReader(Stream stream)
        {
            _readFromStream = async cancel => await stream.ReadAsync(_buffer, 0, BufferSize, cancel);
        }

        public async Task<byte> Read() => await Read(CancellationToken.None);

        // ReSharper disable once UnusedMember.Global
        public async Task<byte> Read(CancellationToken cancel)
        {
            // Refills happen only when the buffer is used up. Each refill takes up to 4096 bytes.
            if(_bufferPosition == _bytesRead)
            {
                try
                {
                    var r = await _readFromStream(cancel);
                    _bytesRead = r;
                }
                catch(Exception)
                {
                    // A read failure is treated like zero bytes, so both end of stream and errors
                    // reach the caller as the same IOException.
                    _bytesRead = 0;
                }

                if(_bytesRead <= 0)
                {
                    throw new IOException("Bytes read less or equal to 0");
                }

                _bufferPosition = 0;
            }

            return _buffer[_bufferPosition++];
        }
    }
}
