namespace De.Lantavo.Common
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The content of a list file: its header and its entries.
    /// </summary>
    /// <typeparam name="T">The type of the entries.</typeparam>
    [DataContract]
    public class LantavoHelperListXml<T>
    {
        /// <summary>Gets or sets the header.</summary>
        [DataMember(Order = 0)]
        public LantavoHeader XmlHeader { get; set; }

        /// <summary>Gets or sets the entries.</summary>
        [DataMember(Order = 1)]
        public List<T> List { get; set; } = new List<T>();
    }
}
