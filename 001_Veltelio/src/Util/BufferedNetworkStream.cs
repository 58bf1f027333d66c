/*
 * Wraps a TcpClient's NetworkStream so that Write never blocks. Data is copied into a ByteBuilder
 * queue, and a DoubleAsyncTask is poked to drain the chunks to the socket and then flush. A failed
 * write raises WriteError, which the constructor wires to DisposeChildren, cancelling pending
 * reads and closing the client and stream. DisposeAsync lets one drain pass finish, then sets a
 * flag so the next pass closes everything after flushing. Reads go straight to the stream, linked
 * to an internal cancel token.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio.Util
{
    public class BufferedNetworkStream
    {
        private readonly ByteBuilder _buffer = new ByteBuilder();
        private readonly TcpClient _client;
        private readonly DoubleAsyncTask _flushAsyncTask;
        private readonly NetworkStream _stream;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public BufferedNetworkStream(TcpClient client)
        {
            _client = client;
            _stream = _client.GetStream();

            _flushAsyncTask = new DoubleAsyncTask(async () =>
            {
                try
                {
                    // Draining stops when the queue is empty or the connection is no longer
                    // usable. Chunks not yet sent stay in the buffer.
                    while(CanWrite)
                    {
                        var chunk = _buffer.GetAndRemoveFirstChunk();
                        if(chunk == null)
                        {
                            break;
                        }

                        await _stream.WriteAsync(chunk, 0, chunk.Length);
                    }

                    // The flush runs even when the pass wrote nothing.
                    await _stream.FlushAsync();

                    if(_disposeChildrenWhenDone)
                    {
                        DisposeChildren();
                    }
                }
                catch
                {
                    WriteError?.Invoke();
                }
            });

            // Subscribing here means any write failure tears down the connection, whether or not
            // callers listen to the event.
            WriteError += DisposeChildren;
        }

        public bool CanWrite => _stream.CanWrite && _client.Connected;

        public bool CanRead => _stream.CanRead && _client.Connected;


        // ReSharper disable once UnusedMember.Global
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count) =>
            await ReadAsync(buffer, offset, count, CancellationToken.None);

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancel)
        {
            // Either the caller's token or the internal one, which DisposeChildren cancels, aborts
            // the read. The linked source is disposed once the read completes.
            using(var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token, cancel))
            {
                return await _stream.ReadAsync(buffer, offset, count, linkedToken.Token);
            }
        }

        public async Task DisposeAsync()
        {
            // The first pass drains what is already queued. The flag is set only after that and
            // before the second poke, so the pass that closes the connection runs after the
            // earlier data has been written.
            await _flushAsyncTask.PokeAndWait();
            _disposeChildrenWhenDone = true;
            _flushAsyncTask.Poke();
        }

        public delegate void WriteErrorHandler();

        public event WriteErrorHandler WriteError;

        public void Write(byte[] data, int offset, int count)
        {
            // Writes made after the connection is lost are dropped silently.
            if(!CanWrite)
            {
                return;
            }

            // The bytes are copied, so the caller may reuse its array as soon as Write returns.
            _buffer.Add(data, offset, count);
            _flushAsyncTask.Poke();
        }

        /// <summary>
        /// The flag is set on the caller's thread and read inside the flush task, so it is
        /// volatile.
        /// </summary>
        private volatile bool _disposeChildrenWhenDone;

        private void DisposeChildren()
        {
            // Cancelling first makes pending ReadAsync calls end before the stream and client are
            // closed.
            _cancel.Cancel();
            NoExceptions.Run(() => _stream.Flush());
            NoExceptions.Run(() => _client.Close());
            NoExceptions.Run(() => _stream.Close());
            NoExceptions.Run(() => _stream.Dispose());
        }
    }
}
