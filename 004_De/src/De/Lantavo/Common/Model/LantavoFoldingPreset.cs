namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A folding preset: whether and how the output is folded, with the folder program for each roll width.
    /// </summary>
    [DataContract]
    public class LantavoFoldingPreset : LantavoListEntry<LantavoFoldingPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private bool _doFolding;
        private bool _useLegendPosition;
        private LantavoFoldingPresetIconKey _iconKey;
        private List<LantavoRollWidthMapping> _rollWidthMappings;

        /// <summary>
        /// Creates the entry with its default values.
        /// </summary>
        public LantavoFoldingPreset()
        {
            _rollWidthMappings = new List<LantavoRollWidthMapping>();
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets whether the output is folded.</summary>
        [DataMember]
        public bool DoFolding
        {
            get { return _doFolding; }
            set { SetValue(ref _doFolding, value, nameof(DoFolding)); }
        }

        /// <summary>Gets or sets whether the legend position of the mappings is used.</summary>
        [DataMember]
        public bool UseLegendPosition
        {
            get { return _useLegendPosition; }
            set { SetValue(ref _useLegendPosition, value, nameof(UseLegendPosition)); }
        }

        /// <summary>Gets or sets the icon shown for the preset.</summary>
        [DataMember]
        public LantavoFoldingPresetIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }

        /// <summary>Gets or sets the folder settings for each roll width.</summary>
        [DataMember]
        public List<LantavoRollWidthMapping> RollWidthMappings
        {
            get { return _rollWidthMappings; }
            set { SetValue(ref _rollWidthMappings, value, nameof(RollWidthMappings)); }
        }
    }
}
