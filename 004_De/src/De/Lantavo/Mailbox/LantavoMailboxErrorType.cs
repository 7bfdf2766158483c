namespace De.Lantavo.Mailbox
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Why a mailbox request failed.
    /// </summary>
    [DataContract]
    public enum LantavoMailboxErrorType
    {
        /// <summary>The mailbox module cannot serve the request.</summary>
        [EnumMember] ModuleNotFound,

        /// <summary>The path does not exist in the mailbox.</summary>
        [EnumMember] PathNotFound,

        /// <summary>The mailbox denied the access.</summary>
        [EnumMember] AccessDenied,
    }
}
