/*
 * Wraps a connected TcpClient so that writes are queued and sent in the background. Write copies
 * bytes into a ByteBuilder and pokes a DoubleAsyncTask, whose body sends the queued chunks in
 * order and then flushes. Reads go straight to the network stream, linked to an internal
 * cancellation source. A write failure raises WriteError, which closes the connection.
 * DisposeAsync waits for one flush pass, then sets a flag so that the next pass disposes the
 * connection once it has flushed.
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
        private readonly NetworkStream _stream;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// Set only by DisposeAsync. When true, the flush pass closes the connection after
        /// everything queued has been sent.
        /// </summary>
        private volatile bool _disposeChildrenWhenDone = false;
        private readonly DoubleAsyncTask _flushAsyncTask;

        public event WriteErrorHandler WriteError;

        public BufferedNetworkStream(TcpClient client)
        {
            _client = client;
            _stream = _client.GetStream();

            _flushAsyncTask = new DoubleAsyncTask(async () =>
            {
                try
                {
                    // always flush in order to pick up disconnects
                    while (CanWrite)
                    {
                        // Chunks come off in the order Write added them. Null means the queue is
                        // empty, which ends the loop, but the flush below still runs.
                        var data = _buffer.GetAndRemoveFirstChunk();
                        if (data == null)
                        {
                            break;
                        }

                        await _stream.WriteAsync(data, 0, data.Length);
                    }

                    await _stream.FlushAsync(); //don't squeeze in

                    if (!_disposeChildrenWhenDone)
                    {
                        return;
                    }

                    DisposeChildren();
                }
                catch
                {
                    // Any exception from writing, flushing or disposing lands here. The handler
                    // added in the constructor runs first and tears down the connection.
                    WriteError?.Invoke();
                }
            });

            WriteError += DisposeChildren;
        }


        public bool CanWrite => _stream.CanWrite && _client.Connected;
        public bool CanRead => _stream.CanRead && _client.Connected;

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            return await ReadAsync(buffer, offset, count, CancellationToken.None);
        }

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancel)
        {
            // Linking to _cancel lets DisposeChildren stop a pending read even when the caller's
            // token is never cancelled. The linked source is disposed once the read completes.
            using (var source = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token, cancel))
            {
                return await _stream.ReadAsync(buffer, offset, count, source.Token);
            }
        }

        public async Task DisposeAsync()
        {
            await _flushAsyncTask.PokeAndWait();

            _disposeChildrenWhenDone = true; //in case task is running, Poke will return immediately. Next iteration of task will dispose instead.
            _flushAsyncTask.Poke();
        }

        public delegate void WriteErrorHandler();

        public void Write(byte[] data, int offset, int count)
        {
            // Data written after a disconnect is dropped rather than queued.
            if (!CanWrite)
            {
                return;
            }

            _buffer.Add(data, offset, count);
            _flushAsyncTask.Poke();
        }

        private void DisposeChildren()
        {
            // Cancelling first signals any read linked to _cancel before the socket and stream are
            // closed.
            _cancel.Cancel();

            NoExceptions.Run(() => _stream.Flush()); // nothing should be left if we are here, but still

            NoExceptions.Run(() => _client.Close());

            NoExceptions.Run(() => _stream.Close());

            NoExceptions.Run(() => _stream.Dispose());
        }
    }
}
