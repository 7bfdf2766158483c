using System;
using System.Collections;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Container class for file detail and media information interaction.
    /// </summary>
    public interface ILantavoMediaManager
    {
        /// <summary>
        /// Must run first; media transfers such as the ICC download use the given file transfer
        /// manager.
        /// </summary>
        void Initialize(ILantavoFileTransferManager fileTransferManager);

        /// <summary>
        /// Gets the media print mode version path.
        /// </summary>
        /// <remarks>
        /// Will be removed with Squital release, thus do not use this methods.
        /// </remarks>
        /// <param name="jobObject">The job object.</param>
        /// <returns>Media Identifier and media path.</returns>
        LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoJobObject jobObject);

        /// <summary>
        /// Gets the media print mode version path.
        /// </summary>
        /// <remarks>
        /// Will be removed with Squital release, thus do not use this methods.
        /// </remarks>
        /// <param name="mediaPrintModeIdentifier">The media print mode identifier.</param>
        /// <returns>Media Identifier and media path.</returns>
        LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        /// <summary>
        /// Gets the media info subsets by target identifier.
        /// </summary>
        /// <param name="targetId">The target identifier.</param>
        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByTargetId(long targetId);

        /// <summary>
        /// Gets the media info subsets by media group identifier.
        /// </summary>
        /// <param name="mediaGroupId">The media group identifier.</param>
        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Sets the user media tags.
        /// </summary>
        /// <param name="mediaId">The media identifier.</param>
        /// <param name="mediaGroupId">The media group identifier.</param>
        /// <param name="tags">The tags.</param>
        void SetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        /// <summary>
        /// Sets the user print mode tags. I.e. PrintMode=Draft,Productivity=0|Basic=1|Balance=2|Quality=3|Uncategorized=2147483647, Vivid=0|Uncategorized=2147483647, Gloss=1|Uncategorized=2147483647, Unidentified=2147483647.
        /// </summary>
        /// <param name="mediaIdentifier">The media identifier.</param>
        /// <param name="printModeForTag">The print mode for tag.</param>
        void SetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);

        /// <summary>
        /// Gets the media template subsets by target identifier.
        /// </summary>
        /// <param name="targetId">The target identifier.</param>
        IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId);

        /// <summary>
        /// Gets the unique media identifier for target.
        /// </summary>
        /// <param name="targetId">The target identifier.</param>
        long GetUniqueMediaIdForTarget(long targetId);

        /// <summary>
        /// Gets the media info.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier);

        /// <summary>
        /// Changes the media.
        /// </summary>
        /// <param name="mediaId">The media identifier.</param>
        /// <param name="mediaGroupId">The media group identifier.</param>
        /// <param name="newName">The new name.</param>
        /// <param name="isFavorite">if set to <c>true</c> [is favorite].</param>
        /// <param name="order">The order.</param>
        void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        /// <summary>
        /// Renames the media.
        /// </summary>
        /// <param name="mediaId">The media identifier.</param>
        /// <param name="mediaGroupId">The media group identifier.</param>
        /// <param name="newName">The new name.</param>
        void RenameMedia(long mediaId, long mediaGroupId, string newName);

        /// <summary>
        /// Deletes the media.
        /// </summary>
        /// <param name="mediaId">The media identifier.</param>
        /// <param name="mediaGroupId">The media group identifier.</param>
        void DeleteMedia(long mediaId, long mediaGroupId);

        /// <summary>
        /// Clones the media.
        /// </summary>
        /// <param name="mediaId">The media identifier.</param>
        /// <param name="mediaGroupId">The media group identifier.</param>
        /// <param name="newMediaName">New name of the media.</param>
        /// <param name="newMediaTypeBidi">The new media type bidi.</param>
        /// <param name="isFavorite">if set to <c>true</c> [is favorite].</param>
        /// <param name="order">The order.</param>
        /// <returns>Id of new media</returns>
        long CloneMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);

        /// <summary>
        /// Clones the media by template.
        /// </summary>
        /// <param name="printerId">The printer identifier.</param>
        /// <param name="mediaTypeParameter">The media type parameter.</param>
        /// <param name="mediaSubtypeParameter">The media subtype parameter.</param>
        /// <param name="newMediaName">New name of the media.</param>
        /// <param name="isFavorite">if set to <c>true</c> [is favorite].</param>
        /// <returns>Id of new media</returns>
        long CloneMediaByTemplate(long printerId, string mediaTypeParameter, string mediaSubtypeParameter, string newMediaName, bool isFavorite);

        /// <summary>
        /// Merges the media.
        /// </summary>
        /// <param name="newMediaFilePath">The new media file path.</param>
        /// <param name="mediaGroupId">The media group identifier.</param>
        void MergeMedia(string newMediaFilePath, long mediaGroupId);

        /// <summary>
        /// Upgrades to latest version.
        /// </summary>
        /// <param name="mediaTemplatePath">The media template path.</param>
        IEnumerable<string> UpgradeExistingMediaToLatestVersion(string mediaTemplatePath, long mediaGroupId);

        /// <summary>
        /// Starts an ICC download for the target's media and print mode; returns false if it was
        /// not started.
        /// </summary>
        bool RequestIccDownload(Guid clientId, Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);
        /// <summary>
        /// Stores the ICC file under id so that AssignIccFile can link it later.
        /// </summary>
        bool AddIccFile(string filePath, Guid id);
        /// <summary>
        /// Links a stored ICC file to print modes, in the order Add then Assign.
        /// </summary>
        void AssignIccFile(Guid id, IEnumerable<LantavoMediaPrintModeIdentifier> printModes);

        /// <summary>
        /// Gets the dither linear variable metadata.
        /// </summary>
        /// <param name="mediaId">The media identifier.</param>
        /// <returns>Dictionary of linear variables with name and default values</returns>
        LantavoPrintModeMetaInformation GetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId);

        /// <summary>
        /// Saves a print mode version and returns an int from the save.
        /// </summary>
        int SavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode);

        /// <summary>
        /// Raised when the set of media has changed.
        /// </summary>
        event EventHandler<EventArgs> MediaInfosChanged;
    }
}
