namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The media sizes a printer reports.
    /// </summary>
    [DataContract]
    public class LantavoMediaSizeList
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaSizeList()
        {
            MediaSizes = new List<LantavoMediaSize>();
        }

        /// <summary>
        /// The sizes.
        /// </summary>
        [DataMember]
        public List<LantavoMediaSize> MediaSizes { get; set; }

        /// <summary>
        /// The sizes the printer can take through the installed feeders of the requested kind:
        /// none when no such feeder is installed, else every size of the list.
        /// </summary>
        /// <param name="feeders">The printer's feeders.</param>
        /// <param name="requestedFeederType">The kind of feeder the job asks for; Undefined for any.</param>
        public IEnumerable<LantavoMediaSize> PossibleMediaSizes(IEnumerable<LantavoFeeder> feeders, LantavoFeederType requestedFeederType)
        {
            bool fed = feeders != null && feeders.Any(x => x.Installed.Installed && (requestedFeederType == LantavoFeederType.Undefined || x.Type == requestedFeederType));
            return fed ? MediaSizes.ToList() : new List<LantavoMediaSize>();
        }
    }
}
