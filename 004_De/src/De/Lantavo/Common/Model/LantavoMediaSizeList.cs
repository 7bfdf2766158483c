namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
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
    }
}
