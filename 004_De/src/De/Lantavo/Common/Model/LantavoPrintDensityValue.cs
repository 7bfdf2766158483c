namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The print density of each colorant in one density mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintDensityValue
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintDensityValue()
        {
        }

        /// <summary>
        /// The density mode these values are for.
        /// </summary>
        [DataMember]
        public int Mode { get; set; }

        /// <summary>
        /// The density of black.
        /// </summary>
        [DataMember]
        public short ValueK { get; set; }

        /// <summary>
        /// The density of cyan.
        /// </summary>
        [DataMember]
        public short ValueC { get; set; }

        /// <summary>
        /// The density of magenta.
        /// </summary>
        [DataMember]
        public short ValueM { get; set; }

        /// <summary>
        /// The density of yellow.
        /// </summary>
        [DataMember]
        public short ValueY { get; set; }
    }
}
