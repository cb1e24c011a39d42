using System;
using System.Collections;
using System.IO;

namespace Quanonor.PocketPC.TheLibrary.IO
{
    /// <summary>
    /// Provides methods to compare two <see cref="System.IO.FileInfo"/> objects.
    /// </summary>
    public class FileInfoComparer : IComparer
    {
        private ComparerType _type;

        /// <summary>
        /// Private, so the two static instances at the end of the class are the only comparers.
        /// </summary>
        private FileInfoComparer(ComparerType type)
        {
            _type = type;
        }

        /// <summary>
        /// Gets comparer type.
        /// </summary>
        public ComparerType Type
        {
            get
            {
                return _type;
            }
        }

        #region IComparer Members

        /// <summary>
        /// Non-generic entry point used by sorts over untyped collections. Any pair where either
        /// side is not a FileInfo, including null, compares as equal instead of throwing.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            if (x is FileInfo && y is FileInfo)
            {
                return Compare((FileInfo) x, (FileInfo) y);
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Compare two <see cref="System.IO.FileInfo"/> objects.
        /// </summary>
        /// <param name="x"><see cref="System.IO.FileInfo"/> to compare.</param>
        /// <param name="y"><see cref="System.IO.FileInfo"/> to compare.</param>
        /// <returns>0 if both objects are equal. 1 if x larger than y, -1 if x smaller than y.</returns>
        public int Compare(FileInfo x, FileInfo y)
        {
            // Ascending order by the chosen timestamp, so older files sort first.
            switch (Type)
            {
                case ComparerType.LastAccessTime:
                    return DateTime.Compare(x.LastAccessTime, y.LastAccessTime);
                case ComparerType.LastWriteTime:
                    return DateTime.Compare(x.LastWriteTime, y.LastWriteTime);
            }
            // Reached only if Type holds a value outside the two enum members.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Type of comparison to perform.
        /// </summary>
        public enum ComparerType
        {
            /// <summary>
            /// Compares the last access time.
            /// </summary>
            LastAccessTime,

            /// <summary>
            /// Compares the last write time.
            /// </summary>
            LastWriteTime
        }

        /// <summary>
        /// Gets a comparer to compare the last access times.
        /// </summary>
        public static readonly FileInfoComparer LastAccessTimeComparer =
            new FileInfoComparer(ComparerType.LastAccessTime);

        /// <summary>
        /// Gets a comparer to compare the last write times.
        /// </summary>
        public static readonly FileInfoComparer LastWriteTimeComparer = new FileInfoComparer(ComparerType.LastWriteTime);
    }
}
