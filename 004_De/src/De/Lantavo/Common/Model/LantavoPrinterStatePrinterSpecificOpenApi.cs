namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The state an OpenApi printer reports beyond the common printer state.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStatePrinterSpecificOpenApi
    {
        /// <summary>
        /// The ids of the scanners the printer supports.
        /// </summary>
        [DataMember]
        public List<int> SupportedScannerIds { get; set; } = new List<int>();

        /// <summary>
        /// The counters the printer reports.
        /// </summary>
        [DataMember]
        public LantavoOpenApiCounters Counter { get; set; } = new LantavoOpenApiCounters();

        /// <summary>
        /// The GUID an OpenApi printer identifies a medium by: the same media type and id always give the same GUID
        /// (a name based GUID over "type/id").
        /// </summary>
        /// <param name="mediaType">The printer's parameter of the media type.</param>
        /// <param name="mediaId">The id of the medium.</param>
        public static Guid MediaTypeAndIdToMediaGuid(string mediaType, string mediaId)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes((mediaType ?? string.Empty) + "/" + (mediaId ?? string.Empty)));
                hash[6] = (byte)((hash[6] & 0x0F) | 0x30);
                hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
                return new Guid(hash);
            }
        }

        /// <summary>
        /// The settings the server hands to the printer.
        /// </summary>
        [DataMember]
        public LantavoPrinterStateOpenApiSetting Setting { get; set; } = new LantavoPrinterStateOpenApiSetting();

        [DataMember]
        public LantavoPrinterStateOpenApiServerStatus ServerStatus { get; set; } = new LantavoPrinterStateOpenApiServerStatus();

        /// <summary>
        /// Gets or sets the machine status the printer reports.
        /// </summary>
        [DataMember]
        public LantavoOpenApiMachineStatus Status { get; set; } = new LantavoOpenApiMachineStatus();

        /// <summary>
        /// Gets or sets the folder the printer has attached.
        /// </summary>
        [DataMember]
        public LantavoOpenApiFolder Folder { get; set; } = new LantavoOpenApiFolder();
    }
}
