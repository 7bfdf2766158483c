/*
 * Opens transfer files on the local disk: readers share a file with other readers, and a created
 * file gets any missing folders, is truncated if it exists and is held exclusively. Deleting a
 * missing file does nothing.
 */
namespace De.Lantavo.Common.FileSystem
{
    using System.IO;

    /// <summary>
    /// Opens the files of a file transfer on the local file system.
    /// </summary>
    public class LantavoFileSystemFactory : ILantavoFileSystemFactory
    {
        /// <inheritdoc/>
        public Stream OpenRead(string fullPath)
        {
            return new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <inheritdoc/>
        public Stream Create(string fullPath)
        {
            string directory = Path.GetDirectoryName(fullPath);
            // A bare file name has no folder to create.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        /// <inheritdoc/>
        public void Delete(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
    }
}
