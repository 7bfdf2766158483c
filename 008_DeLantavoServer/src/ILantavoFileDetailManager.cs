using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Collections;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Adds server-run detection to the client-reported detail flow, keyed by file fingerprint.
    /// </summary>
    public interface ILantavoFileDetailManager : ILantavoFileDetailManagerOffline
    {
        /// <summary>
        /// Starts the asynchronous files size detection.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <param name="filePath">The file path.</param>
        void StartAsynchronousFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath);

        /// <summary>
        /// Starts the asynchronous error file size detection.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <param name="filePath">The file path.</param>
        void StartAsynchronousErrorFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath);

        /// <summary>
        /// Gets the file detail by file fingerprint.
        /// </summary>
        /// <param name="fileFingerprint">The file fingerprint.</param>
        /// <returns>File detail.</returns>
        LantavoFileDetail GetFileDetailByFingerprint(string fileFingerprint);

        /// <summary>
        /// Stops running size detections for the given fingerprints; each fingerprint names one
        /// file.
        /// </summary>
        void CancelFileSizeDetections(IEnumerable<string> fileFingerprints);
    }
}
