using System;
using System.IO;

namespace Quanonor.PocketPC.TheLibrary.IO
{
    /// <summary>
    /// Provides an auto-expanding stream for producer/consumer structures.
    /// </summary>
    public class ProducerConsumerStream : Stream
    {
        /// <summary>
        /// Initializes an instance of ProducerConsumerStream.
        /// </summary>
        public ProducerConsumerStream()
        {
            // Initial capacity is 10000 bytes and each Grow doubles it, so one growth step gives
            // 20000.
            _buffer = new byte[10000];
            _growFactor = 2.0f;
            _offset = 0;
            _length = 0;
            _syncRoot = new object();
        }

        /// <summary>
        /// Gets the current capacity of the stream.
        /// </summary>
        public int Capacity
        {
            get
            {
                return _buffer.Length;
            }
        }

        /// <summary>
        /// Gets the factor by which the stream "grows". The actual grow factor might differ.
        /// </summary>
        public float GrowFactor
        {
            get
            {
                return _growFactor;
            }
        }

        /// <summary>
        /// Gets the offset at which the next read will happen.
        /// </summary>
        protected int Offset
        {
            get
            {
                return _offset;
            }
        }

        #region Stream (Properties)

        /// <summary>
        /// Gets the length of the stream.
        /// </summary>
        public override long Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// Gets the sync root object for this instance.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is possible to read from the stream.
        /// </summary>
        /// <remarks>
        /// This property always returns <b>true</b>.
        /// </remarks>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is possible to seek on the stream.
        /// </summary>
        /// <remarks>
        /// This property always returns <b>false</b>.
        /// </remarks>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is possible to write to the stream.
        /// </summary>
        /// <remarks>
        /// This property always returns <b>true</b>.
        /// </remarks>
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Clears the stream.
        /// </summary>
        /// <remarks>
        /// Note that a call to this method does not affect the buffer size, which stays the same.
        /// </remarks>
        public void Clear()
        {
            _offset = 0;
            _length = 0;
        }

        #region Stream (Methods)

        /// <summary>
        /// Flushes the stream (does nothing in this implementation).
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Gets or sets the position in the stream.
        /// </summary>
        /// <exception cref="NotSupportedException">Property always throw exception, since seeking is not supported.</exception>
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads bytes from the stream.
        /// </summary>
        /// <remarks>
        /// offset + count must be smaller than the buffer size. I know that's in violation with <see cref="Stream.Read"/>, but I don't want to change any parameters. OK?
        /// </remarks>
        /// <param name="buffer">Byte array to read data from.</param>
        /// <param name="offset">Offset within the byte array to start reading.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <returns>Number of actually read bytes.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // The check is against the caller's array, not against how much the stream holds.
            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("(offset + count) cannot larger than buffer.Length");
            }
            int readCount;
            // This is the same lock as Write, Compact and Grow. Compact and Grow take it again
            // from inside Write, which works because Monitor locks are reentrant.
            lock (SyncRoot)
            {
                // Returns fewer bytes than requested when less is buffered, and 0 when empty,
                // without waiting for a producer.
                readCount = (int) System.Math.Min(Length, count);
                Array.Copy(_buffer, Offset, buffer, offset, readCount);
                _length -= readCount;
                // Read bytes stay in the buffer. Their space is reused only when a later Write
                // compacts.
                _offset += readCount;
            }
            return readCount;
        }

        /// <summary>
        /// Set the position of the stream.
        /// </summary>
        /// <remarks>
        /// This method always throw exception, since seeking is not supported.
        /// </remarks>
        /// <param name="offset">Offset to go to.</param>
        /// <param name="origin">Origin from which to go to.</param>
        /// <returns>New postion in the stream.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Set the length of the stream.
        /// </summary>
        /// <remarks>
        /// This method always throw exception, since set length not supported.
        /// </remarks>
        /// <param name="value">New size to set.</param>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Compacts the buffer.
        /// </summary>
        /// <remarks>
        /// This method compacts the buffer, bringing all bytes to start at postion 0.
        /// </remarks>
        private void Compact()
        {
            byte[] tempBuffer;
            lock (SyncRoot)
            {
                // Moves the unread bytes to the front, so all free space ends up at the end.
                tempBuffer = new byte[Length];
                Array.Copy(_buffer, Offset, tempBuffer, 0, (int) Length);
                Array.Copy(tempBuffer, 0, _buffer, 0, (int) Length);
                _offset = 0;
            }
        }

        /// <summary>
        /// Grows the buffer.
        /// </summary>
        /// <remarks>
        /// This method grows the buffer size.
        /// </remarks>
        private void Grow()
        {
            byte[] tempBuffer;
            lock (SyncRoot)
            {
                // The product is truncated to int: 10000 * 2.0 gives 20000.
                tempBuffer = new byte[(int) (Capacity*GrowFactor)];
                // Grow is reached only with Offset 0, so copying from index 0 keeps every unread
                // byte.
                Array.Copy(_buffer, 0, tempBuffer, 0, (int) Length);
                _buffer = tempBuffer;
            }
        }

        /// <summary>
        /// Write data to the buffer.
        /// </summary>
        /// <param name="buffer">Buffer to read data from.</param>
        /// <param name="offset">Offset at which to start reading from.</param>
        /// <param name="count">Number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (SyncRoot)
            {
                // Unread data sits in [Offset, Offset + Length) and writes append after it.
                // Consumed space at the front is reclaimed by Compact first, and Grow runs only
                // once the data already starts at 0. Example: capacity 10000, offset 4000, length
                // 5000, writing 3000 needs 12000, so the data is compacted; 8000 then fits without
                // growing.
                while (Offset + Length + count > Capacity)
                {
                    if (Offset != 0)
                    {
                        Compact();
                    }
                    else
                    {
                        Grow();
                    }
                }
                // After the loop, Offset is 0 or the data already fit, so the target range is
                // inside the buffer.
                Array.Copy(buffer, offset, _buffer, Offset + (int) Length, count);
                _length += count;
            }
        }

        #endregion

        private byte[] _buffer;
        private float _growFactor;
        private int _offset;
        private int _length;

        private object _syncRoot;
    }
}
