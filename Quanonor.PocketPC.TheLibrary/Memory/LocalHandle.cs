using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Quanonor.PocketPC.TheLibrary.Memory
{
    /// <summary>
    /// Provides a disposable wrapper around LocalHandles.
    /// </summary>
    public sealed class LocalHandle : IDisposable
    {
        private IntPtr _pointer;
        private int _size;

        /// <summary>
        /// Creates a LocalHandle.
        /// </summary>
        /// <param name="flags"><see cref="Memory.AllocFlags"/> to use.</param>
        /// <param name="size">Size of allocation.</param>
        public LocalHandle(AllocFlags flags, int size)
        {
            // Size is the requested byte count and is the limit checked by the copy methods below.
            _size = size;
            // LocalAlloc returns IntPtr.Zero on failure, and that value is stored as is.
            _pointer = NativeHelper.LocalAlloc(flags, (uint) size);
        }

        /// <summary>
        /// Internally disposes the object.
        /// </summary>
        ~LocalHandle()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Explicitly disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Zeroing the pointer after freeing means an explicit Dispose followed by the finalizer
        /// frees the block only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_pointer != IntPtr.Zero)
            {
                NativeHelper.LocalFree(_pointer);
                _pointer = IntPtr.Zero;
            }
            // Runs on both paths, so after an explicit Dispose the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the pointer to the LocalHandle's memory buffer.
        /// </summary>
        public IntPtr Pointer
        {
            get
            {
                return _pointer;
            }
        }

        /// <summary>
        /// Gets the size of the LocalHandle's memory buffer.
        /// </summary>
        public int Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Copy data from the LocalHandles memory buffer into a byte array.
        /// </summary>
        /// <param name="buffer">Byte array to write to.</param>
        /// <param name="index">0-based index with <paramref name="buffer"/> to start at.</param>
        /// <param name="count">Number of element to write.</param>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="count"/> is larger than the buffer size.</exception>
        public void CopyTo(byte[] buffer, int index, int count)
        {
            // Only count is checked against Size. The index applies to the managed array, and the
            // native side always starts at the first byte of the block.
            if (count > Size)
            {
                throw new ArgumentException(string.Format("count must be <= {0}", Size));
            }
            Marshal.Copy(Pointer, buffer, index, count);
        }

        /// <summary>
        /// Copy data from the LocalHandles memory buffer into a byte array.
        /// </summary>
        /// <param name="buffer">Byte array to write from.</param>
        /// <param name="index">0-based index with <paramref name="buffer"/> to start at.</param>
        /// <param name="count">Number of element to write.</param>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="count"/> is larger than the buffer size.</exception>
        public void CopyFrom(byte[] buffer, int index, int count)
        {
            if (count > Size)
            {
                throw new ArgumentException(string.Format("count must be <= {0}", Size));
            }
            Marshal.Copy(buffer, index, Pointer, count);
        }

        /// <summary>
        /// Gets a string from the LocalHandles memory buffer with a specific encoding.
        /// </summary>
        /// <returns>Processed String.</returns>
        public string GetString()
        {
            return GetString(0);
        }

        /// <summary>
        /// Gets a string from the LocalHandles memory buffer with a specific encoding.
        /// </summary>
        /// <param name="index">0-based index with buffer to start at.</param>
        /// <returns>Processed String.</returns>
        public string GetString(int index)
        {
            // Overloads without an encoding argument use Encoding.Default.
            return GetString(index, Encoding.Default);
        }

        /// <summary>
        /// Gets a string from the LocalHandles memory buffer with a specific encoding.
        /// </summary>
        /// <param name="encoding"><see cref="Encoding"/> to use.</param>
        /// <returns>Processed String.</returns>
        public string GetString(Encoding encoding)
        {
            return GetString(0, encoding);
        }

        /// <summary>
        /// Gets a string from the LocalHandles memory buffer with a specific encoding.
        /// </summary>
        /// <param name="index">0-based index with buffer to start at.</param>
        /// <param name="encoding"><see cref="Encoding"/> to use.</param>
        /// <returns>Processed String.</returns>
        public string GetString(int index, Encoding encoding)
        {
            // Reads from index to the end of the block. Example: Size 32 and index 8 give 24
            // bytes.
            var buffer = new byte[Size - index];

            Marshal.Copy(new IntPtr(Pointer.ToInt64() + index), buffer, 0, buffer.Length);

            string result = encoding.GetString(buffer, 0, buffer.Length);

            // The whole range is decoded first and then cut at the first NUL. A block with no NUL
            // returns the full decoded range.
            int firstNulIndex = result.IndexOf('\0');

            if (firstNulIndex == -1)
            {
                return result;
            }
            else
            {
                return result.Substring(0, firstNulIndex);
            }
        }
    }
}
