/*
 * Hands out bytes one at a time from a stream, refilling a 4 KB buffer with one read whenever
 * every byte fetched so far has been consumed. Both constructors capture the source in a delegate
 * that fills the same buffer, so Read behaves alike for a BufferedNetworkStream or any Stream.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    public class SingleByteReader
    {
        private const int BufferSize = 4*1024;

        private readonly byte[] _buffer = new byte[BufferSize];
        private int _bufferPosition;
        private int _bytesRead;

        private readonly Func<CancellationToken, Task<int>> _readFromStream;

        public SingleByteReader(BufferedNetworkStream stream)
        {
            _readFromStream = async cancel => await stream.ReadAsync(_buffer, 0, BufferSize, cancel);
        }

        public SingleByteReader(System.IO.Stream stream)
        {
            _readFromStream = async cancel => await stream.ReadAsync(_buffer, 0, BufferSize, cancel);
        }

        public async Task<byte> Read()
        {
            return await Read(CancellationToken.None);
        }

        public async Task<byte> Read(CancellationToken cancel)
        {
            if (_bufferPosition == _bytesRead)
            {
                try
                {
                    // A failed or cancelled read counts as zero bytes. Every failure, end of
                    // stream included, surfaces as the same IOException, and the next call tries a
                    // fresh read.
                    _bytesRead = await _readFromStream(cancel);
                }
                catch (Exception)
                {
                    _bytesRead = 0;
                }

                if (_bytesRead <= 0)
                {
                    _bufferPosition = 0;
                    throw new System.IO.IOException("Bytes read less or equal to 0");
                }

                _bufferPosition = 0;
            }

            return _buffer[_bufferPosition++];
        }
    }
}
