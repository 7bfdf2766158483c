namespace De.Lantavo.Common.FileSystem
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Xml.Serialization;

    /// <summary>
    /// Packs the files of a <see cref="LantavoFileList"/> into a zip archive.
    /// </summary>
    public static class LantavoFileListHelper
    {
        /// <summary>
        /// Packs the files and folders that a file list names into a zip archive, each under its path
        /// relative to the source folder; an existing archive is replaced.
        /// </summary>
        /// <param name="archiveFileName">The archive to write.</param>
        /// <param name="fileListXml">The XML file of the <see cref="LantavoFileList"/>.</param>
        /// <param name="sourceDirectory">The folder the paths of the list are relative to.</param>
        /// <param name="skipUnavailableFiles">True to leave out files that are missing or cannot be read
        /// (such as log files still being written); false to fail on them.</param>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The XML file holds no file list.</exception>
        /// <exception cref="IOException">A listed file is missing or cannot be read, and <paramref name="skipUnavailableFiles"/> is false.</exception>
        public static void CreateArchiveFromFileListXml(string archiveFileName, string fileListXml, string sourceDirectory, bool skipUnavailableFiles)
        {
            LantavoFileList fileList = LantavoXmlManager.XmlToEntity<LantavoFileList>(fileListXml, new XmlSerializer(typeof(LantavoFileList)));
            if (File.Exists(archiveFileName))
            {
                File.Delete(archiveFileName);
            }

            using (ZipArchive archive = ZipFile.Open(archiveFileName, ZipArchiveMode.Create))
            {
                foreach (string path in fileList.Paths)
                {
                    string fullPath = Path.Combine(sourceDirectory, path);
                    if (Directory.Exists(fullPath))
                    {
                        foreach (string file in Directory.EnumerateFiles(fullPath, "*", SearchOption.AllDirectories))
                        {
                            AddFile(archive, file, Path.Combine(path, file.Substring(fullPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), skipUnavailableFiles);
                        }
                    }
                    else
                    {
                        AddFile(archive, fullPath, path, skipUnavailableFiles);
                    }
                }
            }
        }

        private static void AddFile(ZipArchive archive, string file, string entryName, bool skipUnavailableFiles)
        {
            try
            {
                // Shared reading, so files that are still written to (logs) can be packed.
                using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (Stream entry = archive.CreateEntry(entryName.Replace('\\', '/')).Open())
                {
                    source.CopyTo(entry);
                }
            }
            catch (Exception ex) when (skipUnavailableFiles && (ex is IOException || ex is UnauthorizedAccessException))
            {
                LantavoTracer.TraceWarning("File {0} left out of the archive ({1})", file, ex.Message);
            }
        }
    }
}
