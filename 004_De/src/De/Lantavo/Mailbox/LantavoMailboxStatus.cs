namespace De.Lantavo.Mailbox
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of a mailbox.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoMailboxStatus
    {
        /// <summary>The connection has not been tested.</summary>
        [EnumMember] Unknown = 0,

        /// <summary>The mailbox can be reached.</summary>
        [EnumMember] Connected = 1,

        /// <summary>The mailbox is busy with a long action (emptying, packing).</summary>
        [EnumMember] Calculating = 2,
    }
}
