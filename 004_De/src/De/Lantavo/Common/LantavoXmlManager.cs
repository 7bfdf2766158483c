namespace De.Lantavo.Common
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Reads and writes objects as XML files: data contract XML for the program's own data, the
    /// XML serializer for files that come with the program.
    /// </summary>
    public static class LantavoXmlManager
    {
        /// <summary>
        /// Reads an object from a data contract XML file.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="file">The file.</param>
        /// <exception cref="SerializationException">The file holds no <typeparamref name="T"/>.</exception>
        public static T DeserializeFrom<T>(string file)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
                }
            }
            catch (XmlException ex)
            {
                throw new SerializationException(LantavoNewToolsPortable.InvariantFormat("The file {0} is no valid XML.", file), ex);
            }
        }

        /// <summary>
        /// Writes an object into a data contract XML file; the file is replaced only once the new
        /// content is complete.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="file">The file.</param>
        /// <param name="value">The object.</param>
        public static void SerializeInto<T>(string file, T value)
        {
            string temporaryFile = file + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (XmlWriter writer = XmlWriter.Create(temporaryFile, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, value);
            }
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            File.Move(temporaryFile, file);
        }

        /// <summary>
        /// Writes an object into a file and then into its backup file, so that one of the two is
        /// always complete.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="file">The file.</param>
        /// <param name="backupFile">The backup file.</param>
        /// <param name="value">The object.</param>
        public static void SecureSerializeInto<T>(string file, string backupFile, T value)
        {
            SerializeInto(file, value);
            SerializeInto(backupFile, value);
        }

        /// <summary>
        /// Reads an object from an XML file with the given XML serializer.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="file">The file.</param>
        /// <param name="serializer">The serializer of <typeparamref name="T"/>.</param>
        /// <exception cref="SerializationException">The file holds no <typeparamref name="T"/>.</exception>
        public static T XmlToEntity<T>(string file, XmlSerializer serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    return (T)serializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new SerializationException(LantavoNewToolsPortable.InvariantFormat("The file {0} holds no {1}.", file, typeof(T).Name), ex);
            }
        }

        /// <summary>
        /// Copies an XML file that the program ships from its folder into a data folder when the data
        /// folder lacks it or holds an older copy.
        /// </summary>
        /// <param name="fileName">The name of the XML file.</param>
        /// <param name="sourceFolder">The folder the file is shipped in.</param>
        /// <param name="targetFolder">The data folder.</param>
        public static void ReplaceXmlIfNecessary(string fileName, string sourceFolder, string targetFolder)
        {
            string source = Path.Combine(sourceFolder, fileName);
            string target = Path.Combine(targetFolder, fileName);
            if (!File.Exists(source))
            {
                LantavoTracer.TraceWarning("{0} not found.", source);
                return;
            }

            if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(source))
            {
                Directory.CreateDirectory(targetFolder);
                File.Copy(source, target, true);
            }
        }
    }
}
