namespace De.Lantavo.Common.FileSystem
{
    using System.IO;

    /// <summary>
    /// Opens the files that a file transfer reads from or writes to.
    /// </summary>
    public interface ILantavoFileSystemFactory
    {
        /// <summary>
        /// Opens an existing file for reading.
        /// </summary>
        /// <param name="fullPath">The full path of the file.</param>
        Stream OpenRead(string fullPath);

        /// <summary>
        /// Creates (or overwrites) a file for writing, with the folders it lies in.
        /// </summary>
        /// <param name="fullPath">The full path of the file.</param>
        Stream Create(string fullPath);

        /// <summary>
        /// Deletes a file if it exists.
        /// </summary>
        /// <param name="fullPath">The full path of the file.</param>
        void Delete(string fullPath);
    }
}
