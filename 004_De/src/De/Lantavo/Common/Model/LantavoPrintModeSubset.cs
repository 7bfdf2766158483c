namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// What clients and job rules need to know of a print mode of a media: its identifier (with the tag it stands
    /// for when it is virtual), name, resolution and tags.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeSubset()
        {
            Identifier = new LantavoPrintModeIdentifier();
            UserTagIds = new List<int>();
            SystemTagIds = new List<int>();
        }

        /// <summary>
        /// The identifier of the print mode version; a virtual print mode carries the tag it stands for.
        /// </summary>
        [DataMember]
        public LantavoPrintModeIdentifier Identifier { get; set; }

        /// <summary>
        /// The name shown for the print mode.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The resolution the print mode prints with.
        /// </summary>
        [DataMember]
        public LantavoResolution PrintingResolution { get; set; }

        /// <summary>
        /// The print mode tags users gave the print mode.
        /// </summary>
        [DataMember]
        public List<int> UserTagIds { get; set; }

        /// <summary>
        /// The print mode tags the system gave the print mode.
        /// </summary>
        [DataMember]
        public List<int> SystemTagIds { get; set; }
    }
}
