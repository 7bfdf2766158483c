namespace De.Lantavo.Mailbox
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The answer to a mailbox request that the client is sent.
    /// </summary>
    [DataContract]
    public class LantavoMailboxResponse
    {
        /// <summary>
        /// Creates an empty answer (for serialization).
        /// </summary>
        public LantavoMailboxResponse()
        {
        }

        /// <summary>
        /// The answer with one object (the root or a parent folder).
        /// </summary>
        public LantavoMailboxResponse(LantavoMailboxRequestType requestType, LantavoMailboxObject mailboxObject, int mailboxId)
            : this(requestType, mailboxId)
        {
            MailboxObjects = mailboxObject == null ? new List<LantavoMailboxObject>() : new List<LantavoMailboxObject> { mailboxObject };
        }

        /// <summary>
        /// The answer with the objects of a folder.
        /// </summary>
        public LantavoMailboxResponse(LantavoMailboxRequestType requestType, IEnumerable<LantavoMailboxObject> mailboxObjects, int mailboxId)
            : this(requestType, mailboxId)
        {
            MailboxObjects = mailboxObjects?.ToList() ?? new List<LantavoMailboxObject>();
        }

        /// <summary>
        /// The answer to a log on or off.
        /// </summary>
        public LantavoMailboxResponse(LantavoMailboxRequestType requestType, bool successful, int mailboxId)
            : this(requestType, mailboxId)
        {
            Successful = successful;
        }

        /// <summary>
        /// The answer to a path test.
        /// </summary>
        public LantavoMailboxResponse(LantavoMailboxRequestType requestType, bool fileAlreadyExists, string suggestedFileName, string nextBestFileName, string newNamingSchema, int namingSchemaCounter, int mailboxId)
            : this(requestType, mailboxId)
        {
            Successful = true;
            FileAlreadyExists = fileAlreadyExists;
            SuggestedFileName = suggestedFileName;
            NextBestFileName = nextBestFileName;
            NewNamingSchema = newNamingSchema;
            NamingSchemaCounter = namingSchemaCounter;
        }

        private LantavoMailboxResponse(LantavoMailboxRequestType requestType, int mailboxId)
        {
            RequestType = requestType;
            MailboxId = mailboxId;
        }

        /// <summary>Gets or sets what the request asked for.</summary>
        [DataMember]
        public LantavoMailboxRequestType RequestType { get; set; }

        /// <summary>Gets or sets the id of the mailbox.</summary>
        [DataMember]
        public int MailboxId { get; set; }

        /// <summary>Gets or sets the objects found.</summary>
        [DataMember]
        public List<LantavoMailboxObject> MailboxObjects { get; set; }

        /// <summary>Gets or sets whether a log on or off succeeded.</summary>
        [DataMember]
        public bool Successful { get; set; }

        /// <summary>Gets or sets whether the tested file exists already.</summary>
        [DataMember]
        public bool FileAlreadyExists { get; set; }

        /// <summary>Gets or sets the file name suggested.</summary>
        [DataMember]
        public string SuggestedFileName { get; set; }

        /// <summary>Gets or sets the next free file name.</summary>
        [DataMember]
        public string NextBestFileName { get; set; }

        /// <summary>Gets or sets the naming schema of the names.</summary>
        [DataMember]
        public string NewNamingSchema { get; set; }

        /// <summary>Gets or sets the counter of the next free name.</summary>
        [DataMember]
        public int NamingSchemaCounter { get; set; }
    }
}
