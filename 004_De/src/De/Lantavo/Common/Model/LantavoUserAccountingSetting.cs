namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The setting of the user accounting that clients read and change: secure print, and the names and
    /// restrictions of the accounting fields by tag id.
    /// </summary>
    [DataContract]
    public class LantavoUserAccountingSetting
    {
        /// <summary>Gets or sets whether jobs are printed only for a known, logged-on user.</summary>
        [DataMember]
        public bool EnforceSecuredPrint { get; set; }

        /// <summary>Gets or sets the names of the accounting fields by tag id (the fields to rename).</summary>
        [DataMember]
        public Dictionary<int, string> FieldNames { get; set; } = new Dictionary<int, string>();

        /// <summary>Gets or sets how the items of each accounting field are chosen, by tag id.</summary>
        [DataMember]
        public Dictionary<int, LantavoAccountingFieldRestriction> FieldRestriction { get; set; } = new Dictionary<int, LantavoAccountingFieldRestriction>();

        /// <summary>
        /// Gets or sets whether the accounting fields are cleared after a print job is submitted.
        /// </summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitPrint { get; set; }

        /// <summary>
        /// Gets or sets whether the accounting fields are cleared after a copy job is submitted.
        /// </summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitCopy { get; set; }

        /// <summary>
        /// Gets or sets whether the accounting fields are cleared after a scan job is submitted.
        /// </summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitScan { get; set; }

        /// <summary>
        /// Gets or sets how the server reaches the user domain; null leaves it as it is.
        /// </summary>
        [DataMember]
        public LantavoDomainSetting DomainSetting { get; set; }
    }
}
