namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The result of the verification of an update package, as the update client reports it.
    /// </summary>
    [DataContract]
    public class LantavoUpdatePackageStatus
    {
        /// <summary>
        /// The version the update package installs.
        /// </summary>
        [DataMember]
        public string VersionNumber { get; set; }

        /// <summary>
        /// Whether the update package was found valid.
        /// </summary>
        [DataMember]
        public bool Verified { get; set; }
    }
}
