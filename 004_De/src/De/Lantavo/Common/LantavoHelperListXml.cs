namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Reads and writes the list files (a header and the entries, as data contract XML).
    /// </summary>
    public static class LantavoHelperListXml
    {
        /// <summary>
        /// Gives the path of a list file.
        /// </summary>
        /// <param name="listDirectory">The directory of the lists.</param>
        /// <param name="listFileName">The file name.</param>
        public static string GetXmlFilePath(string listDirectory, string listFileName)
        {
            return Path.Combine(listDirectory ?? string.Empty, listFileName);
        }

        /// <summary>
        /// Makes the header of a new list file.
        /// </summary>
        /// <param name="listFileName">The file name.</param>
        /// <param name="version">The version of the list.</param>
        public static LantavoHeader GetXmlHeader(string listFileName, int version)
        {
            return new LantavoHeader
            {
                XmlFile = new LantavoHeaderXmlFile { Name = listFileName, Version = version.ToString(CultureInfo.InvariantCulture) },
            };
        }

        /// <summary>
        /// Reads a list file.
        /// </summary>
        /// <typeparam name="T">The type of the entries.</typeparam>
        /// <param name="xmlFilePath">The path of the file.</param>
        /// <returns>The content; null when the file is missing or cannot be read.</returns>
        public static LantavoHelperListXml<T> ReadXmlFile<T>(string xmlFilePath)
        {
            if (!File.Exists(xmlFilePath))
            {
                return null;
            }
            try
            {
                return LantavoXmlManager.DeserializeFrom<LantavoHelperListXml<T>>(xmlFilePath);
            }
            catch (Exception ex) when (ex is SerializationException || ex is IOException || ex is UnauthorizedAccessException)
            {
                LantavoTracer.TraceException(ex, "The list file {0} could not be read.", xmlFilePath);
                return null;
            }
        }

        /// <summary>
        /// Writes a list file.
        /// </summary>
        /// <typeparam name="T">The type of the entries.</typeparam>
        /// <param name="xmlFilePath">The path of the file.</param>
        /// <param name="xmlHeader">The header.</param>
        /// <param name="list">The entries.</param>
        /// <returns>Whether the file was written.</returns>
        public static bool WriteXmlFile<T>(string xmlFilePath, LantavoHeader xmlHeader, IEnumerable<T> list)
        {
            try
            {
                LantavoXmlManager.SerializeInto(xmlFilePath, new LantavoHelperListXml<T> { XmlHeader = xmlHeader, List = list.ToList() });
                return true;
            }
            catch (Exception ex) when (ex is SerializationException || ex is IOException || ex is UnauthorizedAccessException)
            {
                LantavoTracer.TraceException(ex, "The list file {0} could not be written.", xmlFilePath);
                return false;
            }
        }
    }
}
