/*
 * Contract for moving files between clients and the server, with files named by fingerprint and
 * each exchange tracked by an interaction Guid. HandleInitiateSaveFile receives that Guid together
 * with the target path, the expected size and a completion callback. The begin, package, end and
 * cancel handlers are keyed by the same Guid. The manager is IDisposable, so its owner must
 * dispose of it.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoFileTransferManager : IDisposable
    {
        IEnumerable<string> RequestFileUpload(Guid clientId, Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        /// <summary>
        /// Returns a Guid and also takes a callback shaped (Guid?, Guid), which matches the
        /// customId and interaction id pair used throughout this interface.
        /// </summary>
        Guid InitiateFileInteraction(
            Guid clientId,
            Guid? customId,
            LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic,
            LantavoFileDetectionOption fileDetectionOption,
            Action<Guid?, Guid> handleInteractionId);

        void HandleProcessFileInteractionReply(Guid clientId, Guid interactionId, bool transferNeeded);
        /// <summary>
        /// Unlike HandleProcessFileInteractionReply, this method also carries the customId.
        /// </summary>
        void CallProcessFileInteractionReply(Guid senderId, Guid interactionId, Guid? customId, bool transferNeeded);
        void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile);
        void HandleBeginSaveFile(Guid interactionId);
        void HandleEndSaveFile(Guid interactionId);
        void HandleCancelSaveFile(Guid interactionId);

        /// <summary>
        /// Handles the save file package.
        /// </summary>
        /// <param name="interactionId">The interaction id.</param>
        /// <param name="package">The package.</param>
        void HandleSaveFilePackage(Guid interactionId, byte[] package);
    }
}
