namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Localization;

    /// <summary>
    /// A placeholder a notification's subject or text can hold, with the events it is offered for.
    /// </summary>
    [DataContract]
    public class LantavoNotificationPlaceholder : LantavoListEntry<LantavoNotificationPlaceholder>, ILantavoLocalizedDisplayName
    {
        private string _localizationKey;
        private string _description;
        private LantavoNotificationTypes _notificationEvents;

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

        /// <summary>Gets or sets the events whose notifications can use the placeholder.</summary>
        [DataMember]
        public LantavoNotificationTypes NotificationEvents
        {
            get { return _notificationEvents; }
            set { SetValue(ref _notificationEvents, value, nameof(NotificationEvents)); }
        }
    }
}
