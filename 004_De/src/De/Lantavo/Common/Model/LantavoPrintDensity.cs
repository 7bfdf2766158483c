namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The print densities of a printer: the values of each density mode and the mode in use.
    /// </summary>
    [DataContract]
    public class LantavoPrintDensity
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintDensity()
        {
            Density = new List<LantavoPrintDensityValue>();
        }

        /// <summary>
        /// The values of each mode.
        /// </summary>
        [DataMember]
        public List<LantavoPrintDensityValue> Density { get; set; }

        /// <summary>
        /// The mode in use.
        /// </summary>
        [DataMember]
        public int ActiveDensity { get; set; }
    }
}
