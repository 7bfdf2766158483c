namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// What clients and job rules need to know of a media: its identifier, media type, order and whether it is
    /// loaded.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaInfoSubset()
        {
            Identifier = new LantavoMediaIdentifier();
            MediaType = new LantavoMediaType();
            UserTagIds = new List<int>();
            SystemTagIds = new List<int>();
            PrintModeSubsets = new List<LantavoPrintModeSubset>();
        }

        /// <summary>
        /// The identifier of the media.
        /// </summary>
        [DataMember]
        public LantavoMediaIdentifier Identifier { get; set; }

        /// <summary>
        /// The media type of the media.
        /// </summary>
        [DataMember]
        public LantavoMediaType MediaType { get; set; }

        /// <summary>
        /// Who made the media.
        /// </summary>
        [DataMember]
        public LantavoMediaCreator Creator { get; set; }

        /// <summary>
        /// The place of the media in the lists; 0 and below for none.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Whether the media is a favourite.
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Whether the media is loaded in the host printer.
        /// </summary>
        [DataMember]
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The name shown for the media.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The media file the subset was made from.
        /// </summary>
        [DataMember]
        public string MediaXmlPath { get; set; }

        /// <summary>
        /// The media tags users gave the media.
        /// </summary>
        [DataMember]
        public List<int> UserTagIds { get; set; }

        /// <summary>
        /// The media tags the system gave the media.
        /// </summary>
        [DataMember]
        public List<int> SystemTagIds { get; set; }

        /// <summary>
        /// The print modes of the media: the version in use of each, then the virtual ones that stand for print
        /// mode tags.
        /// </summary>
        [DataMember]
        public List<LantavoPrintModeSubset> PrintModeSubsets { get; set; }

        /// <summary>
        /// Makes the subsets of a media, one for each version of it and colorant it has print modes for, with the
        /// version in use of each print mode.
        /// </summary>
        /// <param name="mediaInfo">The media.</param>
        /// <param name="mediaXmlPath">The media file.</param>
        /// <param name="mediaGroupId">The media group the media belongs to.</param>
        public static IEnumerable<LantavoMediaInfoSubset> CreateMediaInfoSubsets(LantavoMediaInfo mediaInfo, string mediaXmlPath, long mediaGroupId)
        {
            foreach (LantavoMediaInfoVersion version in mediaInfo.MediaInfoVersions)
            {
                foreach (LantavoMediaColorantCompatibility compatibility in version.MediaColorantCompatibilities)
                {
                    var subset = new LantavoMediaInfoSubset
                    {
                        Identifier = new LantavoMediaIdentifier { MediaGroupId = mediaGroupId, MediaId = mediaInfo.MediaId, MediaVersionId = version.Id, ColorantType = compatibility.ColorantTypes },
                        MediaType = version.MediaType,
                        DisplayName = mediaInfo.DisplayName,
                        Creator = mediaInfo.Creator,
                        Order = mediaInfo.Order,
                        IsFavorite = mediaInfo.IsFavorite,
                        MediaXmlPath = mediaXmlPath,
                        UserTagIds = (mediaInfo.UserTags ?? Enumerable.Empty<int>()).ToList(),
                        SystemTagIds = (mediaInfo.SystemTags ?? Enumerable.Empty<int>()).ToList(),
                    };
                    foreach (LantavoPrintMode printMode in compatibility.PrintModes)
                    {
                        LantavoPrintModeVersion printModeVersion = printMode.ActivePrintModeVersion();
                        if (printModeVersion != null)
                        {
                            subset.PrintModeSubsets.Add(new LantavoPrintModeSubset
                            {
                                Identifier = new LantavoPrintModeIdentifier { MediaGroupId = mediaGroupId, MediaId = mediaInfo.MediaId, MediaVersionId = version.Id, PrintModeId = printMode.Id, PrintModeVersionId = printModeVersion.Id },
                                DisplayName = printModeVersion.DisplayName,
                                PrintingResolution = new LantavoResolution(printModeVersion.ResolutionX, printModeVersion.ResolutionY),
                                UserTagIds = (printMode.UserTags ?? Enumerable.Empty<int>()).ToList(),
                                SystemTagIds = (printMode.SystemTags ?? Enumerable.Empty<int>()).ToList(),
                            });
                        }
                    }
                    yield return subset;
                }
            }
        }

        /// <summary>
        /// Makes a copy of the subset with a virtual print mode for each active print mode tag that one of its print
        /// modes carries (a user's tag before the system's): the print mode's identifier with the tag's id and type.
        /// </summary>
        /// <param name="printModeTags">The print mode tags.</param>
        public LantavoMediaInfoSubset CreateNewSubsetWithVirtualizedPrintModes(IEnumerable<LantavoPrintModeTag> printModeTags)
        {
            LantavoMediaInfoSubset copy = this.DeepClone();
            List<LantavoPrintModeSubset> real = copy.PrintModeSubsets.Where(x => x.Identifier.TagType == LantavoTagType.Default).ToList();
            foreach (LantavoPrintModeTag tag in (printModeTags ?? Enumerable.Empty<LantavoPrintModeTag>()).Where(x => x.IsActive))
            {
                LantavoPrintModeSubset tagged = real.FirstOrDefault(x => x.UserTagIds.Contains(tag.Id)) ?? real.FirstOrDefault(x => x.SystemTagIds.Contains(tag.Id));
                if (tagged != null)
                {
                    LantavoPrintModeSubset virtualPrintMode = tagged.DeepClone();
                    virtualPrintMode.Identifier.TagId = tag.Id;
                    virtualPrintMode.Identifier.TagType = tag.TagType;
                    virtualPrintMode.DisplayName = tag.DisplayName;
                    copy.PrintModeSubsets.Add(virtualPrintMode);
                }
            }
            return copy;
        }
    }
}
