// Stands in for the file system mailbox module (a *Module.dll beside the server), which is not in the first commit:
// it serves mailbox type 1, the file system, as a folder of the server below the mailbox folder the manager hands it,
// named after the mailbox, through the server's own LantavoServerFileSystemModule.
namespace De.Lantavo.Mailbox
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using De.Lantavo.Common;
    using De.Lantavo.Server.Azure.FileTransfer;

    /// <summary>
    /// The entry of the module: mailbox type 1, a folder of the server.
    /// </summary>
    public sealed class LantavoMailboxFactory : ILantavoMailboxFactory
    {
        /// <summary>The id of the file system type, the one the static mailboxes are of.</summary>
        private const int FileSystem = 1;

        /// <inheritdoc/>
        public IEnumerable<int> MailboxTypeIds => new[] { FileSystem };

        /// <inheritdoc/>
        public LantavoMailboxType MailboxType(int mailboxTypeId)
        {
            return mailboxTypeId == FileSystem ? new LantavoMailboxType { MailboxTypeId = FileSystem, DisplayName = "File System", Group = LantavoMailboxGroup.Local } : null;
        }

        /// <summary>
        /// Nothing to fill in: a folder of the server needs no address or port.
        /// </summary>
        public void AutoCompleteMailboxInfo(LantavoMailboxInfo mailboxInfo)
        {
        }

        /// <summary>
        /// The module of the folder named after the mailbox below rootPath.
        /// </summary>
        public LantavoMailboxModuleWrapper CreateMailbox(LantavoMailboxInfo mailboxInfo, string rootPath, Action<Guid, LantavoMailboxRequest, Uri> authenticationNeeded, Action<LantavoMailboxInfo, bool> updateMailboxInfo, int authenticationTimeout)
        {
            var module = new LantavoServerFileSystemModule(mailboxInfo, Path.Combine(rootPath, mailboxInfo.DisplayName), null);
            return new LantavoMailboxModuleWrapper(module, authenticationNeeded, updateMailboxInfo, authenticationTimeout);
        }
    }
}
