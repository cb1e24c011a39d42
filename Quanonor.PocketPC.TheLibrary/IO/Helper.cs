using System.IO;

namespace Quanonor.PocketPC.TheLibrary.IO
{
    /// <summary>
    /// Provides methods for I/O.
    /// </summary>
    public sealed class Helper
    {
        private Helper()
        {
        }

        /// <summary>
        /// Recursively creates a directory.
        /// </summary>
        /// <param name="di"></param>
        public static void CreateDirectoryRecursive(DirectoryInfo di)
        {
            // The recursion climbs to the first existing ancestor, then creates each level on the
            // way back down, parent before child.
            if (!Directory.Exists(di.FullName))
            {
                CreateDirectoryRecursive(di.Parent);
                di.Create();
            }
        }
    }
}
