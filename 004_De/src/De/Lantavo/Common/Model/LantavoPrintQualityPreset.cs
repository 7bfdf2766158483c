namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A print quality preset: the colour management and the print-mode tag a job is printed with.
    /// </summary>
    [DataContract]
    public class LantavoPrintQualityPreset : LantavoListEntry<LantavoPrintQualityPreset>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private LantavoPrintQualityPresetIconKey _iconKey;
        private LantavoColorManagementColorSpace _colorManagementColorSpace;
        private LantavoIccSetting _iccSetting;
        private int _printModeTagId;

        /// <summary>
        /// Creates the preset with default colour management.
        /// </summary>
        public LantavoPrintQualityPreset()
        {
            _iccSetting = new LantavoIccSetting();
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the icon shown for the preset.</summary>
        [DataMember]
        public LantavoPrintQualityPresetIconKey IconKey
        {
            get { return _iconKey; }
            set { SetValue(ref _iconKey, value, nameof(IconKey)); }
        }

        /// <summary>Gets or sets the colour space the colour management works in.</summary>
        [DataMember]
        public LantavoColorManagementColorSpace ColorManagementColorSpace
        {
            get { return _colorManagementColorSpace; }
            set { SetValue(ref _colorManagementColorSpace, value, nameof(ColorManagementColorSpace)); }
        }

        /// <summary>Gets or sets the colour profiles and rendering intent.</summary>
        [DataMember]
        public LantavoIccSetting IccSetting
        {
            get { return _iccSetting; }
            set { SetValue(ref _iccSetting, value, nameof(IccSetting)); }
        }

        /// <summary>Gets or sets the id of the print-mode tag the preset prints with.</summary>
        [DataMember]
        public int PrintModeTagId
        {
            get { return _printModeTagId; }
            set { SetValue(ref _printModeTagId, value, nameof(PrintModeTagId)); }
        }

        /// <summary>
        /// Makes a preset of the colour management and the print-mode tag a job area prints with.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        public static LantavoPrintQualityPreset ExtractPrintQualityPreset(LantavoJobArea jobArea)
        {
            if (jobArea == null)
            {
                throw new ArgumentNullException(nameof(jobArea));
            }

            var preset = new LantavoPrintQualityPreset { PrintModeTagId = jobArea.PrintModeIdentifier.TagId };
            if (jobArea.PrintQualitySetting != null)
            {
                preset.ColorManagementColorSpace = jobArea.PrintQualitySetting.ColorManagementColorSpace;
                preset.IccSetting = (jobArea.PrintQualitySetting.IccSetting ?? new LantavoIccSetting()).DeepClone();
            }

            return preset;
        }

        /// <summary>
        /// Writes the preset's colour management into a job's print quality setting.
        /// </summary>
        /// <param name="setting">The print quality setting of the job area.</param>
        public void ApplySettingTo(LantavoPrintQualitySetting setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            setting.ColorManagementColorSpace = ColorManagementColorSpace;
            setting.IccSetting = IccSetting.DeepClone();
        }

        /// <summary>
        /// Whether a job with this print quality setting and print-mode tag prints as the preset says.
        /// </summary>
        /// <param name="setting">The print quality setting of the job area.</param>
        /// <param name="printModeTagId">The id of the job area's print-mode tag.</param>
        public bool IsFitting(LantavoPrintQualitySetting setting, int printModeTagId)
        {
            if (setting == null || printModeTagId != PrintModeTagId || setting.ColorManagementColorSpace != ColorManagementColorSpace)
            {
                return false;
            }

            LantavoIccSetting icc = setting.IccSetting;
            return icc != null
                && icc.RenderingIntent == IccSetting.RenderingIntent
                && icc.RgbInputProfileId == IccSetting.RgbInputProfileId
                && icc.RgbUseEmbeddedProfile == IccSetting.RgbUseEmbeddedProfile
                && icc.CmykInputProfileId == IccSetting.CmykInputProfileId
                && icc.CmykUseEmbeddedProfile == IccSetting.CmykUseEmbeddedProfile
                && icc.LabProfileId == IccSetting.LabProfileId
                && icc.GreyProfileId == IccSetting.GreyProfileId
                && icc.UseX3Profile == IccSetting.UseX3Profile
                && icc.UseFastColor == IccSetting.UseFastColor
                && icc.DisableColorManagementForDeviceCmyk == IccSetting.DisableColorManagementForDeviceCmyk
                && icc.EnableOverprint == IccSetting.EnableOverprint;
        }
    }
}
