namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The setting of the Windows printer driver path of the server: whether it accepts PostScript, which the
    /// server sets from the licence.
    /// </summary>
    [DataContract]
    public class LantavoWpdSetting
    {
        /// <summary>
        /// Gets or sets whether PostScript is enabled (licensed).
        /// </summary>
        [DataMember]
        public bool PostscriptEnabled { get; set; }
    }
}
