namespace LantavoScanCommonPortable
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A scanner the server can offer its clients.
    /// </summary>
    [DataContract]
    public class LantavoScannerInfoNG
    {
        /// <summary>
        /// The id of the scanner; a printer names the scanners it supports by these ids.
        /// </summary>
        [DataMember]
        public int Identifier { get; set; }
    }
}
