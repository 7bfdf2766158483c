namespace De.Lantavo.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Helpers of the server: temporary files and folders.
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

        /// <summary>
        /// Creates a folder, or deletes everything in it if it exists.
        /// </summary>
        /// <param name="directory">The folder.</param>
        /// <param name="secure">True to shred the files it held.</param>
        public static void CreateOrClearDirectory(string directory, bool secure)
        {
            var folder = new DirectoryInfo(directory);
            if (!folder.Exists)
            {
                folder.Create();
                return;
            }

            foreach (FileInfo file in folder.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                SecureOrNormalDeleteFile(file.FullName, secure);
            }

            foreach (DirectoryInfo subfolder in folder.EnumerateDirectories())
            {
                subfolder.Delete(true);
            }
        }

        /// <summary>
        /// Copies the files of a folder into another folder, which is created if missing.
        /// </summary>
        /// <param name="source">The folder copied.</param>
        /// <param name="targetDirectory">The folder copied to.</param>
        /// <param name="recursive">True to copy the subfolders too.</param>
        /// <param name="overwrite">True to replace files of the same name.</param>
        public static void Copy(this DirectoryInfo source, string targetDirectory, bool recursive, bool overwrite)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            Directory.CreateDirectory(targetDirectory);
            foreach (FileInfo file in source.EnumerateFiles())
            {
                file.CopyTo(Path.Combine(targetDirectory, file.Name), overwrite);
            }

            if (recursive)
            {
                foreach (DirectoryInfo subfolder in source.EnumerateDirectories())
                {
                    Copy(subfolder, Path.Combine(targetDirectory, subfolder.Name), true, overwrite);
                }
            }
        }
    }
}
