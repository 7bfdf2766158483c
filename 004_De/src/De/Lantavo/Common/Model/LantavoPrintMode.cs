namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// A print mode of a media, with its versions and the tags users and the system gave it.
    /// </summary>
    [DataContract]
    public class LantavoPrintMode
    {
        /// <summary>
        /// Creates the object without versions and tags.
        /// </summary>
        public LantavoPrintMode()
        {
            PrintModeVersions = new List<LantavoPrintModeVersion>();
            UserTags = new ObservableCollection<int>();
            SystemTags = new ObservableCollection<int>();
        }

        /// <summary>
        /// The id of the print mode within its media version.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// The versions of the print mode.
        /// </summary>
        [DataMember]
        [XmlElement]
        public List<LantavoPrintModeVersion> PrintModeVersions { get; set; }

        /// <summary>
        /// The tags users gave the print mode; null in a media file when there are none.
        /// </summary>
        [DataMember]
        public ObservableCollection<int> UserTags { get; set; }

        /// <summary>
        /// The tags the system gave the print mode; null in a media file when there are none.
        /// </summary>
        [DataMember]
        public ObservableCollection<int> SystemTags { get; set; }

        /// <summary>
        /// Gives the version in use: the active one, else the one of the highest id; null without versions.
        /// </summary>
        public LantavoPrintModeVersion ActivePrintModeVersion()
        {
            return PrintModeVersions?.FirstOrDefault(x => x.IsActive) ?? PrintModeVersions?.OrderBy(x => x.Id).LastOrDefault();
        }
    }
}
