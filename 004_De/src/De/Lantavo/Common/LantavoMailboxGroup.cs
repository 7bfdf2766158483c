namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What a mailbox is for.
    /// </summary>
    [DataContract]
    public enum LantavoMailboxGroup
    {
        /// <summary>No group (an unknown mailbox).</summary>
        [EnumMember] None,

        /// <summary>A folder of the server or of the client's file system.</summary>
        [EnumMember] Local,

        /// <summary>The target of scans.</summary>
        [EnumMember] Scan,

        /// <summary>The local target of scans.</summary>
        [EnumMember] ScanLocal,

        /// <summary>Files sent by e-mail.</summary>
        [EnumMember] Email,

        /// <summary>Files sent as e-mail attachments.</summary>
        [EnumMember] EmailAttachment,
    }
}
