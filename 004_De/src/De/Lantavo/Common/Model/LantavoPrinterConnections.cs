namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The connections a printer can be reached by, by kind.
    /// </summary>
    [DataContract]
    public class LantavoPrinterConnections
    {
        /// <summary>
        /// Creates the object without connections.
        /// </summary>
        public LantavoPrinterConnections()
        {
            OpenApi = new List<LantavoConnectionOpenApi>();
            Folder = new List<LantavoConnectionFolder>();
        }

        /// <summary>
        /// The connections through the printer's Open API.
        /// </summary>
        [DataMember]
        public List<LantavoConnectionOpenApi> OpenApi { get; set; }

        /// <summary>
        /// The connections that write the print files into a folder.
        /// </summary>
        [DataMember]
        public List<LantavoConnectionFolder> Folder { get; set; }

        /// <summary>
        /// The connection in use; null when none is active.
        /// </summary>
        public LantavoConnectionBase Active
        {
            get
            {
                return (OpenApi ?? Enumerable.Empty<LantavoConnectionOpenApi>()).Cast<LantavoConnectionBase>()
                    .Concat(Folder ?? Enumerable.Empty<LantavoConnectionFolder>())
                    .FirstOrDefault(x => x.Active);
            }
        }

        /// <summary>
        /// Takes over the connections set up at another instance of the printer, kind by kind; a kind the
        /// other one has none of stays as it is.
        /// </summary>
        /// <param name="source">The connections to take over.</param>
        public void UpdateFrom(LantavoPrinterConnections source)
        {
            if (source == null)
            {
                return;
            }

            if (source.OpenApi != null && source.OpenApi.Any())
            {
                OpenApi = source.OpenApi.DeepClone();
            }

            if (source.Folder != null && source.Folder.Any())
            {
                Folder = source.Folder.DeepClone();
            }
        }
    }
}
