namespace De.Lantavo.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Helpers of the server: temporary files.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// Gives a new unique file name with the given extension in the temporary folder.
        /// </summary>
        /// <param name="extension">The extension (without the dot), or the end of the file name.</param>
        /// <param name="createFile">True to create the file empty (so the name stays taken), false to leave it for the caller to create.</param>
        public static string GetTempFileName(string extension, bool createFile = true)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension);
            if (createFile)
            {
                File.WriteAllBytes(fileName, Array.Empty<byte>());
            }

            return fileName;
        }
    }
}
