namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One colour that a colour exchange filter replaces by another.
    /// </summary>
    [DataContract]
    public class LantavoColorExchange
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoColorExchange()
        {
            SourceColor = new LantavoLabColorValue();
            TargetColor = new LantavoLabColorValue();
        }

        /// <summary>
        /// The colour that is replaced.
        /// </summary>
        [DataMember]
        public LantavoLabColorValue SourceColor { get; set; }

        /// <summary>
        /// The colour it is replaced by.
        /// </summary>
        [DataMember]
        public LantavoLabColorValue TargetColor { get; set; }

        /// <summary>
        /// How far around the source colour colours are replaced too; 0 for the engine's default.
        /// </summary>
        [DataMember]
        public double ExchangeRadius { get; set; }
    }
}
