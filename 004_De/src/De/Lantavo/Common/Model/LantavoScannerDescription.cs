namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a scanner is shown to the user.
    /// </summary>
    [DataContract]
    public class LantavoScannerDescription
    {
        /// <summary>
        /// The name shown for the scanner.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }
    }
}
