namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A tag that groups media, such as Bond, Film or Glossy.
    /// </summary>
    [DataContract]
    public class LantavoTag : LantavoListEntry<LantavoTag>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }
    }
}
