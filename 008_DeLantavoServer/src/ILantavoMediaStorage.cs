using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Reads and writes media folders on disk.
    /// </summary>
    public interface ILantavoMediaStorage
    {
        /// <summary>
        /// Raised after the stored media change.
        /// </summary>
        event EventHandler<EventArgs> MediaInfoChanged;

        /// <summary>
        /// Fetches all media present in media storage
        /// </summary>
        /// <param name="path">Storage path</param>
        /// <returns>List of media infos (no contents exists yet)</returns>
        IEnumerable<LantavoMediaInfo> FetchAllMediaForPrinter(string path, long mediaGroupId);

        /// <summary>
        /// Store one media to storage (create directory with all necessary files like icon.png, media.spm, PrintModeN.spm)
        /// </summary>
        /// <param name="mediaInfo">Media info object (ONLY this object will be stored in the media folder - so ensure that each required data is provided)</param>
        /// <returns>true on success</returns>
        bool Store(LantavoMediaInfo mediaInfo);

        /// <summary>
        /// Deletes media from storage
        /// </summary>
        /// <param name="mediaInfo">Media info object</param>
        /// <returns>true on success</returns>
        bool Delete(LantavoMediaInfo mediaInfo, long mediaGroupId);

        /// <summary>
        /// Reads media from media folder
        /// </summary>
        /// <param name="path">Full path to the media</param>
        /// <param name="printerMediaManager">The printer media manager.</param>
        /// <returns>Media info object containing all media information</returns>
        LantavoMediaInfo ReadMediaFromFile(string path, ILantavoPrinterMediaManager printerMediaManager);

        /// <summary>
        /// Writes media to media folder
        /// </summary>
        /// <param name="path">Full path to the new media</param>
        /// <param name="printerMediaManager">The printer media manager.</param>
        /// <param name="mediaInfo">Media info object (ONLY this object will be stored in the media folder - so ensure that each required data is provided)</param>
        void WriteMediaToFile(string path, ILantavoPrinterMediaManager printerMediaManager, LantavoMediaInfo mediaInfo);
    }
}
