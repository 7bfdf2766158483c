namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// A file as the server and its clients name it in a file interaction: its path, where it is
    /// shown from, and the fingerprint that identifies its content.
    /// </summary>
    public interface ILantavoFileInfoBasic
    {
        /// <summary>
        /// The fingerprint that identifies the content of the file.
        /// </summary>
        string Fingerprint { get; }

        /// <summary>
        /// The full path of the file.
        /// </summary>
        string FullPath { get; }

        /// <summary>
        /// The name of the file shown to users.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The path of the file shown to users.
        /// </summary>
        string DisplayFullPath { get; }

        /// <summary>
        /// The mailbox the path lies in; 0 for a path of the file system.
        /// </summary>
        int MailboxId { get; }
    }
}
