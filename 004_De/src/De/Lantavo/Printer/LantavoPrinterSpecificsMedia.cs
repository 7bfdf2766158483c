/*
 * Turns media info objects into XML text and back, and finds a print mode version inside a media
 * info. Both directions share one serializer. Writing goes through an XmlWriter into a memory
 * stream whose bytes are then decoded as text. The search walks the media info versions in order
 * and returns the first one whose colorant compatibilities hold the wanted print mode and version
 * ids.
 */
namespace De.Lantavo.Printer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Reads and writes the media files of the printers (XML in the namespace <see cref="LantavoMediaInfo.XmlNamespace"/>,
    /// root element MediaInfo) and finds print mode versions in them.
    /// </summary>
    public class LantavoPrinterSpecificsMedia : ILantavoPrinterMediaManager
    {
        /// <summary>
        /// Built once and shared by every serialize and deserialize call.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(LantavoMediaInfo));

        /// <inheritdoc />
        public IEnumerable<Type> RetrieveKnownTypes()
        {
            return new[] { typeof(LantavoMediaInfoVersion), typeof(LantavoMediaColorantCompatibility), typeof(LantavoPrintMode), typeof(LantavoPrintModeVersion) };
        }

        /// <inheritdoc />
        public string SerializeMediaInfo(LantavoMediaInfo mediaInfo)
        {
            // Written as UTF-8 (the encoding the media files are stored in), so the declaration names it.
            var encoding = new UTF8Encoding(false);
            using (var stream = new MemoryStream())
            {
                // The writer must be disposed before the stream is read, because disposing flushes
                // its buffered output; reading inside this block could give cut-off text.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = encoding }))
                {
                    Serializer.Serialize(writer, mediaInfo);
                }
                // UTF8Encoding(false) writes no byte order mark, so the decoded string starts with
                // the XML declaration.
                return encoding.GetString(stream.ToArray());
            }
        }

        /// <inheritdoc />
        public LantavoMediaInfo DeserializeMediaInfo(Stream stream)
        {
            // XmlSerializer reports content it cannot read as InvalidOperationException, which
            // matches the interface's contract.
            return (LantavoMediaInfo)Serializer.Deserialize(stream);
        }

        /// <inheritdoc />
        public LantavoMediaPrintModeVersionPath CreateMediaPrintModeVersionPath(LantavoMediaInfo mediaInfo, long printModeId, long printModeVersionId)
        {
            if (mediaInfo == null)
            {
                throw new ArgumentNullException(nameof(mediaInfo));
            }

            // The first media info version that holds the pair wins, so a version id found in two
            // media versions resolves to the earlier one.
            foreach (LantavoMediaInfoVersion mediaInfoVersion in mediaInfo.MediaInfoVersions)
            {
                // Print modes with the id may sit in several compatibilities; their versions are
                // flattened together before the version id is matched.
                LantavoPrintModeVersion printModeVersion = mediaInfoVersion.MediaColorantCompatibilities
                    .SelectMany(x => x.PrintModes).Where(x => x.Id == printModeId)
                    .SelectMany(x => x.PrintModeVersions).FirstOrDefault(x => x.Id == printModeVersionId);
                if (printModeVersion != null)
                {
                    return new LantavoMediaPrintModeVersionPath { MediaId = mediaInfo.MediaId, MediaInfoVersion = mediaInfoVersion, PrintModeVersion = printModeVersion };
                }
            }

            // Also reached when the media has no versions at all.
            throw new InvalidOperationException($"The media {mediaInfo.MediaId} has no version {printModeVersionId} of print mode {printModeId}.");
        }
    }
}
