namespace De.Lantavo.Mailbox
{
    using System.IO;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.FileSystem;

    /// <summary>
    /// A file or folder in a mailbox.
    /// </summary>
    [DataContract]
    public class LantavoMailboxObject
    {
        /// <summary>
        /// The id of the mailbox of the local file system, which the mailbox manager always wires up.
        /// </summary>
        private const int LocalFileSystemMailboxId = 5;

        /// <summary>
        /// Creates an empty object (for serialization).
        /// </summary>
        public LantavoMailboxObject()
        {
        }

        /// <summary>
        /// Creates the object.
        /// </summary>
        /// <param name="mailboxId">The id of the mailbox.</param>
        /// <param name="fullPath">The full path in the mailbox.</param>
        /// <param name="isFolder">Whether the object is a folder.</param>
        public LantavoMailboxObject(int mailboxId, string fullPath, bool isFolder)
        {
            MailboxId = mailboxId;
            FullPath = fullPath;
            IsFolder = isFolder;
            DisplayName = fullPath == null ? null : Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>Gets or sets the id of the mailbox.</summary>
        [DataMember]
        public int MailboxId { get; set; }

        /// <summary>Gets or sets the full path in the mailbox.</summary>
        [DataMember]
        public string FullPath { get; set; }

        /// <summary>Gets or sets the name shown.</summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>Gets or sets whether the object is a folder.</summary>
        [DataMember]
        public bool IsFolder { get; set; }

        /// <summary>
        /// The mailbox object of a file description; a file outside mailboxes lies in the mailbox of the
        /// local file system.
        /// </summary>
        /// <param name="fileInfoBasic">The file description; null gives null.</param>
        public static LantavoMailboxObject CreateFrom(ILantavoFileInfoBasic fileInfoBasic)
        {
            return fileInfoBasic == null ? null : new LantavoMailboxObject(fileInfoBasic.MailboxId == 0 ? LocalFileSystemMailboxId : fileInfoBasic.MailboxId, fileInfoBasic.FullPath, false);
        }
    }
}
