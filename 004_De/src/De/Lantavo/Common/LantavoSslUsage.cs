namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether the connection to the user domain uses LDAP over SSL (port 636).
    /// </summary>
    [DataContract]
    public enum LantavoSslUsage
    {
        /// <summary>Plain LDAP only.</summary>
        [EnumMember]
        NoSsl = 0,
        /// <summary>LDAP over SSL only.</summary>
        [EnumMember]
        Force = 1,
        /// <summary>LDAP over SSL first, plain LDAP when that fails.</summary>
        [EnumMember]
        Automatically = 2,
    }
}
