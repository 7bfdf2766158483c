namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Who a job is accounted to: the user and the values given for the accounting fields.
    /// </summary>
    [DataContract]
    public class LantavoJobAccountingSetting
    {
        /// <summary>
        /// Creates a setting without user and values.
        /// </summary>
        public LantavoJobAccountingSetting()
        {
            AccountingValues = new List<LantavoJobAccountingValue>();
        }

        /// <summary>
        /// The security id of the user the job belongs to.
        /// </summary>
        [DataMember]
        public string UserSid { get; set; }

        /// <summary>
        /// The values given for the accounting fields.
        /// </summary>
        [DataMember]
        public List<LantavoJobAccountingValue> AccountingValues { get; set; }
    }
}
