namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Corrects the greys of an image by a table.
    /// </summary>
    [DataContract]
    public class LantavoFilterGreyCorrection
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterGreyCorrection()
        {
            GreyCorrections = new List<LantavoGreyCorrection>();
        }

        /// <summary>
        /// Whether the filter is on.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// The entries of the table.
        /// </summary>
        [DataMember]
        public List<LantavoGreyCorrection> GreyCorrections { get; set; }
    }
}
