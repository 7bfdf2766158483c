/*
 * Manages mailbox presets and list entries. It handles client mailbox requests and authentication,
 * prepares file uploads, and resolves server paths, names and extensions for basic file infos.
 * Mailboxes are addressed by integer id, while clients and requests use Guids. Finished downloads
 * and uploads are reported through the DownloadFinished and UploadFinished events.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Mailbox;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoMailboxManager : ILantavoPresetManager<LantavoMailboxInfo>, ILantavoListEntryProvider<LantavoMailboxInfo>
    {
        IEnumerable<LantavoMailboxType> AvailableMailboxModules { get; }

        event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;
        event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        void MailboxRequest(LantavoMailboxRequest request, Guid clientId, Guid? interactionId, Guid? customId);
        /// <summary>
        /// This shorter overload leaves out the interaction and custom ids.
        /// </summary>
        void MailboxRequest(LantavoMailboxRequest request, Guid clientId);
        void MailboxAuthentication(LantavoMailboxRequest request, bool canceled, Guid clientId);
        LantavoMailboxUploadHelper FileUploadPreparations(string fileDestinationFolder, string fileName, string outputFileTypeExtension, int fileMailboxId, bool doIncrementFileName);
        string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic);

        string GetFileName(ILantavoFileInfoBasic fileInfoBasic);

        string GetExtension(ILantavoFileInfoBasic fileInfoBasic);

        void StoreAuthorizationCode(Guid requestId, string authorizationCode);

        LantavoMailboxInfo CreateMailbox(LantavoMailboxType mailboxType);

        void EmptyMailbox(int mailboxId);

        /// <summary>
        /// Besides the client id, a transfer is tracked by its own transfer Guid.
        /// </summary>
        void TransferMailbox(int mailboxId, Guid transferId, Guid clientId);
    }
}
