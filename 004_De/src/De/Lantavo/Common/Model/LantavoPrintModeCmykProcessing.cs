namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The CMYK processing of a print mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeCmykProcessing
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeCmykProcessing()
        {
        }

        /// <summary>
        /// The limit of the total ink in percent.
        /// </summary>
        [DataMember]
        public int CmykLimit { get; set; }
    }
}
