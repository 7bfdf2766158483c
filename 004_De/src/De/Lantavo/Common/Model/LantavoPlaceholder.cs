namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A placeholder a stamp text can hold (date, page number, user and more), replaced when the stamp is printed.
    /// </summary>
    [DataContract]
    public class LantavoPlaceholder : LantavoListEntry<LantavoPlaceholder>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private string _description;

        /// <inheritdoc />
        [DataMember]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetValue(ref _localizationKey, value, nameof(LocalizationKey)); }
        }

        /// <summary>Gets or sets the description shown for the placeholder.</summary>
        [DataMember]
        public string Description
        {
            get { return _description; }
            set { SetValue(ref _description, value, nameof(Description)); }
        }
    }
}
