namespace De.Lantavo.Mailbox
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Ids of mailboxes that are views of the server rather than stored mailboxes. Stored mailboxes get
    /// positive ids and 0 means a file outside mailboxes, so these ids are negative.
    /// </summary>
    [DataContract]
    public enum LantavoViewMailboxId
    {
        /// <summary>The files clients uploaded to the server; they are still copied into the file pool.</summary>
        [EnumMember]
        Upload = -2,
    }
}
