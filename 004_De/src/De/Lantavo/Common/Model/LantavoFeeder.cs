namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A media feeder (roll, tray, manual feed) of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFeeder
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFeeder()
        {
            State = new LantavoFeederState();
            Installed = new LantavoFeederInstalled();
            LoadedMedia = new LantavoLoadedMedia();
        }

        /// <summary>
        /// The printer's index of the feeder.
        /// </summary>
        [DataMember]
        public uint Index { get; set; }

        /// <summary>
        /// The kind of feeder.
        /// </summary>
        [DataMember]
        public LantavoFeederType Type { get; set; }

        /// <summary>
        /// Whether it is installed.
        /// </summary>
        [DataMember]
        public LantavoFeederInstalled Installed { get; set; }

        /// <summary>
        /// The name the engine knows the feeder by; empty for the default (roll_n, tray_n, tray_manual).
        /// </summary>
        [DataMember]
        public string ParameterName { get; set; }

        /// <summary>
        /// The loaded medium.
        /// </summary>
        [DataMember]
        public LantavoLoadedMedia LoadedMedia { get; set; }

        /// <summary>
        /// The feeder's errors and warnings.
        /// </summary>
        [DataMember]
        public LantavoFeederState State { get; set; }

        /// <summary>
        /// The largest size the feeder takes; a height of 0 means no limit.
        /// </summary>
        [DataMember]
        public LantavoMillimeterExtent MaximumSize { get; set; } = new LantavoMillimeterExtent();
    }
}
