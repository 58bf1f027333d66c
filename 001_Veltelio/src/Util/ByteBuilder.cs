/*
 * A first-in, first-out queue of byte chunks with a running total length, where every access takes
 * a lock on the queue. Add copies the caller's bytes, while AddReference stores the array itself,
 * so later changes by the caller show through. GetAndRemoveFirstChunk removes whole chunks from
 * the front. ToArray joins all chunks without removing any.
 */
using System;
using System.Collections.Generic;

namespace Veltelio.Util
{
    public class ByteBuilder
    {
        private readonly Queue<byte[]> _store = new Queue<byte[]>();
        /// <summary>
        /// This always equals the sum of the lengths of the queued chunks.
        /// </summary>
        private int _length;

        public void AddReference(byte[] bytes)
        {
            // Empty arrays are skipped, so GetAndRemoveFirstChunk never returns a zero-length
            // chunk.
            if(bytes.Length == 0)
            {
                return;
            }

            lock(_store)
            {
                _length += bytes.Length;
                _store.Enqueue(bytes);
            }
        }

        public void Add(byte[] buffer, int offset, int count)
        {
            if(count == 0)
            {
                return;
            }

            var newBuffer = new byte[count];
            Array.Copy(buffer, offset, newBuffer, 0, count);
            AddReference(newBuffer);
        }

        public void AddByte(byte b) => AddReference(new[] {b});

        public void Clear()
        {
            lock(_store)
            {
                _store.Clear();
                _length = 0;
            }
        }

        public int Length
        {
            get
            {
                lock(_store)
                {
                    return _length;
                }
            }
        }

        public byte[] GetAndRemoveFirstChunk()
        {
            lock(_store)
            {
                if(_store.Count == 0)
                {
                    return null;
                }

                var first = _store.Dequeue();
                _length -= first.Length;
                return first;
            }
        }

        public byte[] ToArray(int offset, int count)
        {
            lock(_store)
            {
                // Length takes the same lock again, which is allowed because Monitor locks are
                // reentrant. With 10 bytes stored, offset 4 and count 6 succeeds, while count 7 or
                // count 0 throws.
                if(count <= 0 || (count + offset) > Length)
                {
                    throw new IndexOutOfRangeException();
                }

                // The whole content is copied before the slice is taken.
                var content = ToArray();
                var array = new byte[count];
                Array.Copy(content, offset, array, 0, count);
                return array;
            }
        }

        public byte[] ToArray()
        {
            lock(_store)
            {
                // For chunks of 3 and 2 bytes, the result is 5 bytes long, with the chunks copied
                // at positions 0 and 3.
                var array = new byte[_length];
                var pos = 0;
                foreach(var b in _store)
                {
                    Array.Copy(b, 0, array, pos, b.Length);
                    pos += b.Length;
                }

                return array;
            }
        }
    }
}
