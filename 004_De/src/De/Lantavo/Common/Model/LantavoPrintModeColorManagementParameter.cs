namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour management of a print mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeColorManagementParameter
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeColorManagementParameter()
        {
        }

        /// <summary>
        /// The ICC profile (calibration) of the print mode.
        /// </summary>
        [DataMember]
        public string IccFile { get; set; }
    }
}
