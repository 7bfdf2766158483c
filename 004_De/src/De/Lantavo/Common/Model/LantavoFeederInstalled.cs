namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether a feeder is installed in the printer.
    /// </summary>
    [DataContract]
    public class LantavoFeederInstalled
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFeederInstalled()
        {
        }

        /// <summary>
        /// Whether the feeder is installed.
        /// </summary>
        [DataMember]
        public bool Installed { get; set; }
    }
}
