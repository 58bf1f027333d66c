/*
 * Accumulates byte arrays in a FIFO queue, locking on the queue itself and tracking the total
 * length so that callers get the size without walking the chunks. Add copies the caller's slice,
 * while AddReference stores the given array, so later changes to that array show up in the
 * builder. GetAndRemoveFirstChunk lets a consumer drain chunks in insertion order.
 */
using System;
using System.Collections.Generic;

namespace Veltelio.Util
{
    public class ByteBuilder
    {
        private readonly Queue<byte[]> _store = new Queue<byte[]>();
        private int _length;

        public void AddReference(byte[] bytes)
        {
            // Empty arrays are never queued, so every drained chunk has at least one byte.
            if (bytes.Length == 0)
            {
                return;
            }

            lock (_store)
            {
                _length += bytes.Length;
                _store.Enqueue(bytes);
            }
        }

        public void Add(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return;
            }

            // The copy keeps the stored bytes independent of later writes into the caller's
            // buffer.
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);

            AddReference(data);
        }

        public void AddByte(byte b)
        {
            AddReference(new[] {b});
        }

        public void Clear()
        {
            lock (_store)
            {
                _store.Clear();
                _length = 0;
            }
        }

        public int Length
        {
            get
            {
                lock (_store)
                {
                    return _length;
                }
            }
        }

        public byte[] GetAndRemoveFirstChunk()
        {
            lock (_store)
            {
                if (_store.Count == 0)
                {
                    return null;
                }

                var item = _store.Dequeue();
                _length -= item.Length;
                return item;
            }
        }

        public byte[] ToArray(int offset, int count)
        {
            lock (_store)
            {
                // The range must fit in the current length: offset 2 with count 3 needs at least
                // five bytes. Length takes the same lock again, which Monitor allows because it is
                // re-entrant.
                if (count <= 0 || count + offset > Length)
                {
                    throw new IndexOutOfRangeException();
                }

                // The whole content is concatenated first and the slice is then copied out, so the
                // cost grows with the total length and not only with count.
                var data = ToArray();
                var result = new byte[count];

                Array.Copy(data, offset, result, 0, count);
                return result;
            }
        }

        public byte[] ToArray()
        {
            lock (_store)
            {
                var result = new byte[_length];

                var offset = 0;
                foreach (var b in _store)
                {
                    Array.Copy(b, 0, result, offset, b.Length);
                    offset += b.Length;
                }

                return result;
            }
        }
    }
}
