namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// An accounting tier: the printed area of colour jobs, or of monochrome jobs of one colorant,
    /// whose total coverage lies between a minimum and a maximum in %.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTierEntry : LantavoListEntry<LantavoAccountingTierEntry>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private string _userSid;
        private bool _isColor;
        private LantavoColorantColor _monochromeColorant;
        private double _minimumCoverage;
        private double _maximumCoverage;

        /// <summary>
        /// Creates a tier of the black monochrome jobs.
        /// </summary>
        public LantavoAccountingTierEntry()
        {
            _monochromeColorant = LantavoColorantColor.Black;
        }

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the security id of the user the tier belongs to; empty for a shared one.</summary>
        [DataMember]
        public string UserSid
        {
            get { return _userSid; }
            set { SetValue(ref _userSid, value, nameof(UserSid)); }
        }

        /// <summary>Gets or sets whether the tier counts colour jobs.</summary>
        [DataMember]
        public bool IsColor
        {
            get { return _isColor; }
            set { SetValue(ref _isColor, value, nameof(IsColor)); }
        }

        /// <summary>Gets or sets the colorant of the monochrome jobs the tier counts.</summary>
        [DataMember]
        public LantavoColorantColor MonochromeColorant
        {
            get { return _monochromeColorant; }
            set { SetValue(ref _monochromeColorant, value, nameof(MonochromeColorant)); }
        }

        /// <summary>Gets or sets the total coverage in % above which a job belongs to the tier (from 0 on for 0).</summary>
        [DataMember]
        public double MinimumCoverage
        {
            get { return _minimumCoverage; }
            set { SetValue(ref _minimumCoverage, value, nameof(MinimumCoverage)); }
        }

        /// <summary>Gets or sets the total coverage in % up to which a job belongs to the tier.</summary>
        [DataMember]
        public double MaximumCoverage
        {
            get { return _maximumCoverage; }
            set { SetValue(ref _maximumCoverage, value, nameof(MaximumCoverage)); }
        }
    }
}
