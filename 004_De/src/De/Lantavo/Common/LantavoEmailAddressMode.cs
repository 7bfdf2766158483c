namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Where an e-mail mailbox takes the recipient of a scan from.
    /// </summary>
    [DataContract]
    public enum LantavoEmailAddressMode
    {
        /// <summary>The user enters the address on the device; it is kept in the scan setting.</summary>
        [EnumMember] ChooseOnDevice,

        /// <summary>The e-mail address of the user the job belongs to.</summary>
        [EnumMember] LoggedInUsersEmail,

        /// <summary>The address in the scan setting.</summary>
        [EnumMember] FromSignature,
    }
}
