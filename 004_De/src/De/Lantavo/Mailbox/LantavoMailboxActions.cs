namespace De.Lantavo.Mailbox
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The actions a mailbox type supports beyond reading and writing files.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoMailboxActions
    {
        /// <summary>None.</summary>
        [EnumMember] None = 0,

        /// <summary>The mailbox asks the user to log on.</summary>
        [EnumMember] Authentication = 1,

        /// <summary>The mailbox asks the user to log on in a browser (OAuth 2).</summary>
        [EnumMember] BrowserAuthentication = 2,
    }
}
