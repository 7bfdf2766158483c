namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The gamma of dithering.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeGamma
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeGamma()
        {
            Value = 1d;
        }

        /// <summary>
        /// The gamma function.
        /// </summary>
        [DataMember]
        public LantavoGammaFunction Function { get; set; }

        /// <summary>
        /// The gamma value.
        /// </summary>
        [DataMember]
        public double Value { get; set; }
    }
}
