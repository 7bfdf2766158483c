namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// A media of a printer as its media file holds it: its header, name, versions with their print modes, and
    /// the tags users and the system gave it.
    /// </summary>
    [DataContract]
    [XmlRoot("MediaInfo", Namespace = XmlNamespace)]
    [XmlType(Namespace = XmlNamespace)]
    public class LantavoMediaInfo
    {
        /// <summary>
        /// The namespace of the media files.
        /// </summary>
        public const string XmlNamespace = "http://tempuri.org/LantavoXml.xsd";

        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaInfo()
        {
            Header = new LantavoHeader();
            MediaInfoVersions = new List<LantavoMediaInfoVersion>();
            UserTags = new ObservableCollection<int>();
            SystemTags = new ObservableCollection<int>();
        }

        /// <summary>
        /// The header of the media file (its name and version).
        /// </summary>
        [DataMember]
        public LantavoHeader Header { get; set; }

        /// <summary>
        /// The id of the media within its media group.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public long MediaId { get; set; }

        /// <summary>
        /// The name shown for the media.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The key of the localized name; empty for a name of its own.
        /// </summary>
        [DataMember]
        public string LocalizationKey { get; set; }

        /// <summary>
        /// Who made the media.
        /// </summary>
        [DataMember]
        public LantavoMediaCreator Creator { get; set; }

        /// <summary>
        /// Whether the media is a favourite.
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }

        /// <summary>
        /// The place of the media in the lists; 0 and below for none.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// The versions of the media.
        /// </summary>
        [DataMember]
        [XmlElement]
        public List<LantavoMediaInfoVersion> MediaInfoVersions { get; set; }

        /// <summary>
        /// The tags users gave the media; null in a media file when there are none.
        /// </summary>
        [DataMember]
        public ObservableCollection<int> UserTags { get; set; }

        /// <summary>
        /// The tags the system gave the media; null in a media file when there are none.
        /// </summary>
        [DataMember]
        public ObservableCollection<int> SystemTags { get; set; }

        /// <summary>
        /// The file the media was read from or is written to; not part of the file.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string PhysicalPath { get; set; }

        /// <summary>
        /// Gives the version of the media in use: the one of the highest id; null for a media without versions.
        /// </summary>
        public LantavoMediaInfoVersion ActiveMediaInfoVersion()
        {
            return MediaInfoVersions?.OrderBy(x => x.Id).LastOrDefault();
        }

        /// <summary>
        /// Gives the print mode an identifier names (media version, colorant and print mode); null when the media
        /// has none such.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        public LantavoPrintMode PrintModeByIdentifier(LantavoMediaPrintModeIdentifier identifier)
        {
            return (MediaInfoVersions ?? new List<LantavoMediaInfoVersion>())
                .Where(x => x.Id == identifier.MediaVersionId)
                .SelectMany(x => x.MediaColorantCompatibilities).Where(x => x.ColorantTypes == identifier.ColorantType)
                .SelectMany(x => x.PrintModes).FirstOrDefault(x => x.Id == identifier.PrintModeId);
        }

        /// <summary>
        /// Gives the print mode version an identifier names; null when the media has none such.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        public LantavoPrintModeVersion PrintModeVersionByIdentifier(LantavoMediaPrintModeIdentifier identifier)
        {
            return PrintModeByIdentifier(identifier)?.PrintModeVersions.FirstOrDefault(x => x.Id == identifier.PrintModeVersionId);
        }

        /// <summary>
        /// Gives the version in use of the print mode of an id for a colorant in the media version in use; null when
        /// there is none such.
        /// </summary>
        /// <param name="colorantType">The colorant.</param>
        /// <param name="printModeId">The print mode.</param>
        public LantavoPrintModeVersion CorrespondingPrintModeVersion(LantavoColorantColor colorantType, long printModeId)
        {
            LantavoPrintMode printMode = ActiveMediaInfoVersion()?.MediaColorantCompatibilities
                .Where(x => x.ColorantTypes == colorantType).SelectMany(x => x.PrintModes).FirstOrDefault(x => x.Id == printModeId);
            return printMode?.ActivePrintModeVersion();
        }
    }
}
