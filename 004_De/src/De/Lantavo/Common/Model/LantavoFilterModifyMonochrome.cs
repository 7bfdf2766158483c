namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Cleans a black and white image and inverts it.
    /// </summary>
    [DataContract]
    public class LantavoFilterModifyMonochrome
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterModifyMonochrome()
        {
            Despeckle = new LantavoDespeckleSetting();
            HoleFilling = new LantavoDespeckleSetting();
        }

        /// <summary>
        /// Removes small black specks.
        /// </summary>
        [DataMember]
        public LantavoDespeckleSetting Despeckle { get; set; }

        /// <summary>
        /// Fills small white holes.
        /// </summary>
        [DataMember]
        public LantavoDespeckleSetting HoleFilling { get; set; }

        /// <summary>
        /// Whether the image is inverted.
        /// </summary>
        [DataMember]
        public bool Invert { get; set; }
    }
}
