namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of the connection to the user domain (Active Directory / LDAP).
    /// </summary>
    [DataContract]
    public enum LantavoConnectionState
    {
        /// <summary>No connection is open; also the state while no domain is configured.</summary>
        [EnumMember]
        Disconnected = 0,
        /// <summary>A connection is being opened.</summary>
        [EnumMember]
        Connecting = 1,
        /// <summary>The connection is open.</summary>
        [EnumMember]
        Connected = 2,
        /// <summary>The connection is being closed.</summary>
        [EnumMember]
        Disconnecting = 3,
        /// <summary>The connection could not be opened.</summary>
        [EnumMember]
        ConnectionError = 4,
        /// <summary>The connection is open, but the last check of the domain failed.</summary>
        [EnumMember]
        Error = 5,
    }
}
