namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour a cartridge holds.
    /// </summary>
    [DataContract]
    public class LantavoColorantColorInfo
    {
        /// <summary>Gets or sets the colour.</summary>
        [DataMember]
        public LantavoColorantColor Color { get; set; }
    }
}
