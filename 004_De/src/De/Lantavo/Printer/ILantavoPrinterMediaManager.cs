namespace De.Lantavo.Printer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Reads and writes the media files of a kind of printer and finds print mode versions in them.
    /// </summary>
    public interface ILantavoPrinterMediaManager
    {
        /// <summary>
        /// Gives the types a media file can hold besides the media info's own.
        /// </summary>
        IEnumerable<Type> RetrieveKnownTypes();

        /// <summary>
        /// Writes a media info as the text of a media file; empty when it cannot be written.
        /// </summary>
        /// <param name="mediaInfo">The media info.</param>
        string SerializeMediaInfo(LantavoMediaInfo mediaInfo);

        /// <summary>
        /// Reads a media info from the content of a media file.
        /// </summary>
        /// <param name="stream">The content of the file.</param>
        /// <exception cref="InvalidOperationException">The content is no media info.</exception>
        LantavoMediaInfo DeserializeMediaInfo(Stream stream);

        /// <summary>
        /// Gives the media's active version and a print mode version of it.
        /// </summary>
        /// <param name="mediaInfo">The media.</param>
        /// <param name="printModeId">The print mode.</param>
        /// <param name="printModeVersionId">The version of the print mode.</param>
        /// <exception cref="InvalidOperationException">The media has no such print mode version.</exception>
        LantavoMediaPrintModeVersionPath CreateMediaPrintModeVersionPath(LantavoMediaInfo mediaInfo, long printModeId, long printModeVersionId);
    }
}
