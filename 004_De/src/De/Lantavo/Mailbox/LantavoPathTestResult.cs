namespace De.Lantavo.Mailbox
{
    /// <summary>
    /// Whether a file can be written to a path of a mailbox, with the names it could take instead.
    /// </summary>
    public class LantavoPathTestResult
    {
        /// <summary>Gets or sets whether a file of that name exists already.</summary>
        public bool FileAlreadyExists { get; set; }

        /// <summary>Gets or sets the file name suggested.</summary>
        public string SuggestedFileName { get; set; }

        /// <summary>Gets or sets the next free file name of the naming schema.</summary>
        public string NextBestFileName { get; set; }

        /// <summary>Gets or sets the naming schema the names follow ({0}: the counter).</summary>
        public string NewNamingSchema { get; set; }

        /// <summary>Gets or sets the counter of the next free name.</summary>
        public int NamingSchemaCounter { get; set; }

        /// <summary>Gets or sets why the path could not be tested; null on success.</summary>
        public LantavoMailboxError MailboxException { get; set; }
    }
}
