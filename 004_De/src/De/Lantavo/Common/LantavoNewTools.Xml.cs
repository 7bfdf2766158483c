namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Helpers of files: listing by extension, the header of an XML file, deep copies with known types.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// Lists the files of a folder (not its subfolders) whose extension is the given one, in any case.
        /// </summary>
        /// <param name="path">The folder.</param>
        /// <param name="extension">The extension, with or without the leading dot.</param>
        public static IEnumerable<string> EnumerateFiles(this string path, string extension)
        {
            string wanted = "." + extension.TrimStart('.');
            return Directory.EnumerateFiles(path)
                .Where(x => string.Equals(Path.GetExtension(x), wanted, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the header (LantavoHeader element below the root) of an XML file; null when the file has none
        /// or cannot be read.
        /// </summary>
        /// <param name="file">The XML file.</param>
        public static LantavoHeader GetXmlHeader(this string file)
        {
            try
            {
                using (var reader = XmlReader.Create(file))
                {
                    reader.MoveToContent();
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1 && reader.LocalName == nameof(LantavoHeader))
                        {
                            var serializer = new XmlSerializer(typeof(LantavoHeader), new XmlRootAttribute(nameof(LantavoHeader)) { Namespace = reader.NamespaceURI });
                            return (LantavoHeader)serializer.Deserialize(reader.ReadSubtree());
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is InvalidOperationException || e is UnauthorizedAccessException)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "The header of {0} could not be read.", file);
            }
            return null;
        }

        /// <summary>
        /// Makes a deep copy of an object, telling the serializer the types the object may hold besides its own.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="source">The object; null gives null.</param>
        /// <param name="knownTypes">The types the object may hold.</param>
        public static T DeepClone<T>(T source, IEnumerable<Type> knownTypes)
            where T : class
        {
            return LantavoCloneExtensions.DeepClone(source, knownTypes);
        }
    }
}
