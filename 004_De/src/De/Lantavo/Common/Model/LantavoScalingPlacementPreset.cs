namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A scaling and placement preset: the factor a job is scaled by and where it is placed on the media.
    /// </summary>
    [DataContract]
    public class LantavoScalingPlacementPreset : LantavoListEntry<LantavoScalingPlacementPreset>
    {
        private string _localizationKey;
        private LantavoScalingPlacementSetting _setting;

        /// <summary>
        /// Creates the preset with default scaling and placement.
        /// </summary>
        public LantavoScalingPlacementPreset()
        {
            _setting = new LantavoScalingPlacementSetting();
        }

        /// <summary>Gets or sets the key of the localized name; null for a name that is not localized.</summary>
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the scaling and placement.</summary>
        [DataMember]
        public LantavoScalingPlacementSetting Setting
        {
            get { return _setting; }
            set { SetValue(ref _setting, value, nameof(Setting)); }
        }
    }
}
