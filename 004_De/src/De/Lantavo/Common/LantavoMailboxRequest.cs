namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Mailbox;

    /// <summary>
    /// A request to a mailbox: browse it, copy a file from or into it, log on or test a path.
    /// </summary>
    [DataContract]
    public class LantavoMailboxRequest
    {
        /// <summary>
        /// Creates an empty request (for serialization).
        /// </summary>
        public LantavoMailboxRequest()
        {
            RequestId = Guid.NewGuid();
        }

        /// <summary>
        /// Creates a request that copies a file.
        /// </summary>
        /// <param name="requestType">What the request asks for.</param>
        /// <param name="source">The file copied.</param>
        /// <param name="target">Where it is copied to.</param>
        public LantavoMailboxRequest(LantavoMailboxRequestType requestType, ILantavoFileInfoBasic source, ILantavoFileInfoBasic target)
            : this()
        {
            RequestType = requestType;
            SourceMailboxObject = LantavoMailboxObject.CreateFrom(source);
            TargetMailboxObject = LantavoMailboxObject.CreateFrom(target);
        }

        /// <summary>Gets or sets the id of the request, under which the answer comes.</summary>
        [DataMember]
        public Guid RequestId { get; set; }

        /// <summary>Gets or sets what the request asks for.</summary>
        [DataMember]
        public LantavoMailboxRequestType RequestType { get; set; }

        /// <summary>Gets or sets the object the request reads (and the mailbox it goes to).</summary>
        [DataMember]
        public LantavoMailboxObject SourceMailboxObject { get; set; }

        /// <summary>Gets or sets the object the request writes.</summary>
        [DataMember]
        public LantavoMailboxObject TargetMailboxObject { get; set; }

        /// <summary>Gets or sets the path a TestPath request tests (and the mailbox it goes to).</summary>
        [DataMember]
        public LantavoMailboxObject TestPathObject { get; set; }

        /// <summary>Gets or sets the e-mail address an upload to a scan or e-mail mailbox is sent to.</summary>
        [DataMember]
        public string CurrentRecipientEmailAddress { get; set; }
    }
}
