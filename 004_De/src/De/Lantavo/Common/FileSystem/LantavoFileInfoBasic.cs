namespace De.Lantavo.Common.FileSystem
{
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// The description of a file that crosses the service: its fingerprint, its path and, for a file in a
    /// mailbox, the mailbox id.
    /// </summary>
    [DataContract]
    public class LantavoFileInfoBasic : ILantavoFileInfoBasic
    {
        /// <summary>
        /// Creates an empty description (for serialization).
        /// </summary>
        public LantavoFileInfoBasic()
        {
        }

        /// <summary>
        /// Describes a file of the server's file system.
        /// </summary>
        /// <param name="fullPath">The full path of the file.</param>
        public LantavoFileInfoBasic(string fullPath)
            : this(0, fullPath)
        {
        }

        /// <summary>
        /// Describes a file in a mailbox.
        /// </summary>
        /// <param name="mailboxId">The id of the mailbox; 0 for a file outside mailboxes.</param>
        /// <param name="fullPath">The full path of the file.</param>
        public LantavoFileInfoBasic(int mailboxId, string fullPath)
        {
            MailboxId = mailboxId;
            FullPath = fullPath;
            DisplayFullPath = fullPath;
            DisplayName = fullPath == null ? null : Path.GetFileName(fullPath);
        }

        /// <summary>
        /// Gets or sets the fingerprint of the file.
        /// </summary>
        [DataMember]
        public string Fingerprint { get; set; }

        /// <summary>
        /// Gets or sets the full path of the file.
        /// </summary>
        [DataMember]
        public string FullPath { get; set; }

        /// <summary>
        /// Gets or sets the name shown for the file.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the path shown for the file.
        /// </summary>
        [DataMember]
        public string DisplayFullPath { get; set; }

        /// <summary>
        /// Gets or sets the id of the mailbox that holds the file.
        /// </summary>
        [DataMember]
        public int MailboxId { get; set; }

        /// <summary>
        /// Copies any file description into one that can be sent; null stays null.
        /// </summary>
        /// <param name="fileInfoBasic">The file description.</param>
        public static LantavoFileInfoBasic CreateFrom(ILantavoFileInfoBasic fileInfoBasic)
        {
            if (fileInfoBasic == null)
            {
                return null;
            }

            return new LantavoFileInfoBasic
            {
                Fingerprint = fileInfoBasic.Fingerprint,
                FullPath = fileInfoBasic.FullPath,
                DisplayName = fileInfoBasic.DisplayName,
                DisplayFullPath = fileInfoBasic.DisplayFullPath,
                MailboxId = fileInfoBasic.MailboxId,
            };
        }
    }
}
