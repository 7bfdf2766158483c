namespace De.Lantavo.Common.FileSystem
{
    using System;

    /// <summary>
    /// The receiving side of a file transfer as the sender sees it: each step of a transfer is handed to
    /// the action given for it, which passes it on to the receiver (on the server: a client callback).
    /// </summary>
    public class LantavoFileReceiverProxy
    {
        private readonly Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> _initiateFileInteraction;
        private readonly Action<Guid, Guid, Guid?> _beginSaveFile;
        private readonly Action<Guid, Guid, Guid?> _endSaveFile;
        private readonly Action<Guid, Guid, Guid?> _cancelSaveFile;
        private readonly Action<Guid, Guid, Guid?, byte[]> _saveFilePackage;

        /// <summary>
        /// Creates the proxy from the actions that reach the receiver; each takes the receiver id, the
        /// interaction id and the custom id first.
        /// </summary>
        public LantavoFileReceiverProxy(
            Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> initiateFileInteraction,
            Action<Guid, Guid, Guid?> beginSaveFile,
            Action<Guid, Guid, Guid?> endSaveFile,
            Action<Guid, Guid, Guid?> cancelSaveFile,
            Action<Guid, Guid, Guid?, byte[]> saveFilePackage)
        {
            _initiateFileInteraction = initiateFileInteraction ?? throw new ArgumentNullException(nameof(initiateFileInteraction));
            _beginSaveFile = beginSaveFile ?? throw new ArgumentNullException(nameof(beginSaveFile));
            _endSaveFile = endSaveFile ?? throw new ArgumentNullException(nameof(endSaveFile));
            _cancelSaveFile = cancelSaveFile ?? throw new ArgumentNullException(nameof(cancelSaveFile));
            _saveFilePackage = saveFilePackage ?? throw new ArgumentNullException(nameof(saveFilePackage));
        }

        /// <summary>
        /// Offers the receiver a file.
        /// </summary>
        public void InitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            _initiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
        }

        /// <summary>
        /// Tells the receiver that the packages of the file follow.
        /// </summary>
        public void BeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _beginSaveFile(receiverId, interactionId, customId);
        }

        /// <summary>
        /// Hands the receiver the next package of the file.
        /// </summary>
        public void SaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package)
        {
            _saveFilePackage(receiverId, interactionId, customId, package);
        }

        /// <summary>
        /// Tells the receiver that the file is complete.
        /// </summary>
        public void EndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _endSaveFile(receiverId, interactionId, customId);
        }

        /// <summary>
        /// Tells the receiver that the file will not be completed.
        /// </summary>
        public void CancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _cancelSaveFile(receiverId, interactionId, customId);
        }
    }
}
