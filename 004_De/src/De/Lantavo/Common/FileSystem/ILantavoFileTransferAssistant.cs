namespace De.Lantavo.Common.FileSystem
{
    using System;

    /// <summary>
    /// Carries out file transfers in packages: it sends files it offered to a receiver, and saves the
    /// files a sender hands it.
    /// </summary>
    public interface ILantavoFileTransferAssistant : IDisposable
    {
        /// <summary>
        /// Offers a file to the receiver and returns the new interaction id; handleInteractionId gets the
        /// custom id with the new id before the receiver is asked.
        /// </summary>
        Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        /// <summary>
        /// The receiver's answer to an offer: the file is sent if it needs it, otherwise the offer ends.
        /// Returns false for an unknown interaction.
        /// </summary>
        bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        /// <summary>
        /// Expects a file of sourceFileSize bytes under the interaction id and saves it to targetFilePath;
        /// callbackFinishSaveFile tells whether it was saved whole (a negative size: the size is not known).
        /// </summary>
        void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile);

        /// <summary>
        /// The packages of an expected file follow.
        /// </summary>
        void HandleBeginSaveFile(Guid interactionId);

        /// <summary>
        /// The next package of an expected file.
        /// </summary>
        void HandleSaveFilePackage(Guid interactionId, byte[] package);

        /// <summary>
        /// The expected file is complete.
        /// </summary>
        void HandleEndSaveFile(Guid interactionId);

        /// <summary>
        /// The expected file will not be completed.
        /// </summary>
        void HandleCancelSaveFile(Guid interactionId);
    }
}
