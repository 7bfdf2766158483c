namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A colorant (toner) cartridge of a printer.
    /// </summary>
    [DataContract]
    public class LantavoColorantCartridge
    {
        /// <summary>Gets or sets the cartridge's unit number.</summary>
        [DataMember]
        public uint Index { get; set; }

        /// <summary>Gets or sets the cartridge's name.</summary>
        [DataMember]
        public string Name { get; set; }
    }
}
