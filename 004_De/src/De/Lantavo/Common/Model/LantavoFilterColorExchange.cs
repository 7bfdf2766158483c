namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Replaces colours by other colours.
    /// </summary>
    [DataContract]
    public class LantavoFilterColorExchange
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterColorExchange()
        {
            ColorExchanges = new List<LantavoColorExchange>();
        }

        /// <summary>
        /// Whether the filter is on.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// The colours to replace.
        /// </summary>
        [DataMember]
        public List<LantavoColorExchange> ColorExchanges { get; set; }
    }
}
