namespace De.Lantavo.Mailbox
{
    /// <summary>
    /// A prepared upload into a mailbox: the temporary file to write and where it goes in the mailbox.
    /// </summary>
    public class LantavoMailboxUploadHelper
    {
        /// <summary>
        /// Creates the helper.
        /// </summary>
        /// <param name="temporaryFullFilePath">The file on the server to write the content to.</param>
        /// <param name="finalMailboxId">The id of the mailbox the file goes to.</param>
        /// <param name="finalFullFilePath">The path of the file in that mailbox.</param>
        public LantavoMailboxUploadHelper(string temporaryFullFilePath, int finalMailboxId, string finalFullFilePath)
        {
            TemporaryFullFilePath = temporaryFullFilePath;
            FinalMailboxId = finalMailboxId;
            FinalFullFilePath = finalFullFilePath;
        }

        /// <summary>Gets the file on the server to write the content to.</summary>
        public string TemporaryFullFilePath { get; }

        /// <summary>Gets the id of the mailbox the file goes to.</summary>
        public int FinalMailboxId { get; }

        /// <summary>Gets the path of the file in that mailbox.</summary>
        public string FinalFullFilePath { get; }
    }
}
