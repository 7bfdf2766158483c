namespace De.Lantavo.Mailbox
{
    using System;
    using System.Collections.Generic;
    using De.Lantavo.Common;

    /// <summary>
    /// The entry of a mailbox module assembly (type De.Lantavo.Mailbox.LantavoMailboxFactory): the mailbox
    /// types it serves and their mailboxes.
    /// </summary>
    public interface ILantavoMailboxFactory
    {
        /// <summary>Gets the ids of the mailbox types the module serves.</summary>
        IEnumerable<int> MailboxTypeIds { get; }

        /// <summary>The mailbox type of an id; null for a type the module does not serve.</summary>
        LantavoMailboxType MailboxType(int mailboxTypeId);

        /// <summary>Fills in what a mailbox of the module's types lacks (server addresses, ports).</summary>
        void AutoCompleteMailboxInfo(LantavoMailboxInfo mailboxInfo);

        /// <summary>
        /// Creates the module of a mailbox below rootPath (the server's mailbox folder); see
        /// <see cref="ILantavoMailboxModule.Initialize"/> for the actions.
        /// </summary>
        LantavoMailboxModuleWrapper CreateMailbox(LantavoMailboxInfo mailboxInfo, string rootPath, Action<Guid, LantavoMailboxRequest, Uri> authenticationNeeded, Action<LantavoMailboxInfo, bool> updateMailboxInfo, int authenticationTimeout);
    }
}
