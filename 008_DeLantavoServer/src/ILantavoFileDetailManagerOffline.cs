using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.ServiceModel;

namespace De.Lantavo.Server
{
    /// <summary>
    /// File detail flow in which the client does the detection and reports the results back to the
    /// server.
    /// </summary>
    public interface ILantavoFileDetailManagerOffline
    {
        /// <summary>
        /// Requests the client file size detection.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <param name="filePath">The file path.</param>
        void RequestClientFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath);

        /// <summary>
        /// Clients the file detail information.
        /// </summary>
        /// <param name="interactionId">The interaction id.</param>
        /// <param name="customId">The custom id.</param>
        /// <param name="fileDetail">The file detail.</param>
        /// <exception cref="FaultException">If the file fingerprint has already been set for the object.</exception>
        void ClientFileDetailInit(System.Guid interactionId, System.Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// Client detail information.
        /// </summary>
        /// <param name="interactionId">The interaction id.</param>
        /// <param name="customId">The custom id.</param>
        /// <param name="fileDetail">The file detail.</param>
        void ClientFileDetailDone(System.Guid interactionId, System.Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// Clients the page detail done.
        /// </summary>
        /// <param name="interactionId">The interaction id.</param>
        /// <param name="customId">The custom id.</param>
        /// <param name="pageDetail">The page detail.</param>
        /// <param name="indexWithinPageDetails">Index within the page details (global index of all pages).</param>
        void ClientPageDetailDone(System.Guid interactionId, System.Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        /// <summary>
        /// Downloads the complete.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="successful">if set to <c>true</c> [successful].</param>
        void DownloadComplete(LantavoFileInteractionCard interactionCard, string filePath, bool successful);
    }
}
