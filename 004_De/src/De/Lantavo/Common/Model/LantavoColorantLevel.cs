namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How full a cartridge is.
    /// </summary>
    [DataContract]
    public class LantavoColorantLevel
    {
        /// <summary>Gets or sets the level the printer reports.</summary>
        [DataMember]
        public double Level { get; set; }
    }
}
