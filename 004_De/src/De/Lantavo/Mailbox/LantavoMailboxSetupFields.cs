namespace De.Lantavo.Mailbox
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The fields a mailbox type needs (or may have) when a mailbox of it is set up.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoMailboxSetupFields
    {
        /// <summary>None.</summary>
        [EnumMember] None = 0,

        /// <summary>The path of the mailbox.</summary>
        [EnumMember] Path = 1,

        /// <summary>A user name and password that may be left out.</summary>
        [EnumMember] OptionalAccessCredentials = 2,
    }
}
