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

        /// <summary>Gets or sets the colour the cartridge holds.</summary>
        [DataMember]
        public LantavoColorantColorInfo Color { get; set; } = new LantavoColorantColorInfo();

        /// <summary>Gets or sets how full the cartridge is.</summary>
        [DataMember]
        public LantavoColorantLevel Level { get; set; } = new LantavoColorantLevel();

        /// <summary>Gets or sets the cartridge's errors and warnings.</summary>
        [DataMember]
        public LantavoColorantCartridgeState State { get; set; } = new LantavoColorantCartridgeState();
    }
}
