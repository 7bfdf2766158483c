namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The gamma indexes of the four half axes of the a and b channels of a Lab image.
    /// </summary>
    [DataContract]
    public class LantavoLabSaturation
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoLabSaturation()
        {
        }

        /// <summary>
        /// The gamma index of the positive a (red) half axis; 0 leaves it unchanged.
        /// </summary>
        [DataMember]
        public int GammaAPlus { get; set; }

        /// <summary>
        /// The gamma index of the negative a (green) half axis.
        /// </summary>
        [DataMember]
        public int GammaAMinus { get; set; }

        /// <summary>
        /// The gamma index of the positive b (yellow) half axis.
        /// </summary>
        [DataMember]
        public int GammaBPlus { get; set; }

        /// <summary>
        /// The gamma index of the negative b (blue) half axis.
        /// </summary>
        [DataMember]
        public int GammaBMinus { get; set; }
    }
}
