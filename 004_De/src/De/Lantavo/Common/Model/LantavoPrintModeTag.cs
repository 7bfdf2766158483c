namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A print-mode tag: a graphics mode paired with a quality mode, such as Lineart/Tech.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeTag : LantavoListEntry<LantavoPrintModeTag>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private string _graphicsMode;
        private string _qualityMode;

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the graphics mode (Lineart, Graphics, Photo).</summary>
        [DataMember]
        public string GraphicsMode
        {
            get { return _graphicsMode; }
            set { SetValue(ref _graphicsMode, value, nameof(GraphicsMode)); }
        }

        /// <summary>Gets or sets the quality mode (Draft, Normal, Quality, Tech).</summary>
        [DataMember]
        public string QualityMode
        {
            get { return _qualityMode; }
            set { SetValue(ref _qualityMode, value, nameof(QualityMode)); }
        }
    }
}
