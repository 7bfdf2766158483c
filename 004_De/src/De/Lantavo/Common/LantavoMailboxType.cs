namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;
    using De.Lantavo.Mailbox;

    /// <summary>
    /// A kind of mailbox that a mailbox module offers (a folder share, an e-mail account, a cloud store):
    /// what it is for, what setting it needs and what it supports.
    /// </summary>
    [DataContract]
    public class LantavoMailboxType
    {
        /// <summary>Gets or sets the id of the type.</summary>
        [DataMember]
        public int MailboxTypeId { get; set; }

        /// <summary>Gets or sets the name shown for the type.</summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>Gets or sets what mailboxes of the type are for.</summary>
        [DataMember]
        public LantavoMailboxGroup Group { get; set; }

        /// <summary>Gets or sets the actions beyond reading and writing files the type supports.</summary>
        [DataMember]
        public LantavoMailboxActions SupportedMailboxActions { get; set; }

        /// <summary>Gets or sets the fields a mailbox of the type must have.</summary>
        [DataMember]
        public LantavoMailboxSetupFields RequiredFields { get; set; }

        /// <summary>Gets or sets the fields a mailbox of the type may have.</summary>
        [DataMember]
        public LantavoMailboxSetupFields OptionalFields { get; set; }

        /// <summary>Gets or sets the port a new mailbox of the type gets.</summary>
        [DataMember]
        public uint DefaultPort { get; set; }

        /// <summary>Gets or sets whether the connection to a mailbox of the type can be tested.</summary>
        [DataMember]
        public bool CanTestConnection { get; set; }

        /// <summary>
        /// Tells whether two mailboxes of the type reach the same place the same way (path, port, user
        /// name and password), so a tested connection still holds.
        /// </summary>
        public bool IsConnectionRelevantDataEqual(LantavoMailboxInfo first, LantavoMailboxInfo second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            return string.Equals(first.Path, second.Path, StringComparison.OrdinalIgnoreCase)
                && first.Port == second.Port
                && string.Equals(first.UserName, second.UserName, StringComparison.Ordinal)
                && string.Equals(first.Password, second.Password, StringComparison.Ordinal);
        }
    }
}
