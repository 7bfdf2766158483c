/*
 * Contract for previews of file pages, identified by fingerprint and page index. Clients can
 * request standard, custom-pixel and tiled previews. Previews can be deleted by fingerprint, and
 * their creation can be cancelled by request id.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoPreviewManager
    {
        /// <summary>
        /// Each request method returns a bool and carries the client id and an optional custom id.
        /// </summary>
        bool RequestStandardPreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);
        
        bool RequestCustomPreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize);

        /// <summary>
        /// Tiled requests also take the tile list, a size with scaling, and a filter container.
        /// </summary>
        bool RequestTilePreviewTransfer(
            Guid clientId,
            Guid? customId,
            string fileFingerprint,
            int pageIndex,
            IEnumerable<GraphicsEngine.LantavoGffPreviewTile> tiles,
            LantavoPixelSizeWithScaling previewSizeWithScaling,
            LantavoTilePreviewFilterContainer filterContainer);

        void DeletePreviews(IEnumerable<string> fileFingerprints);

        /// <summary>
        /// Cancels preview creation
        /// </summary>
        /// <param name="requestIds">customId. Will be sent with JobPreviewProgressEvent</param>
        void CancelPreviewCreation(IEnumerable<Guid> requestIds);

        void Initialize();
    }
}
