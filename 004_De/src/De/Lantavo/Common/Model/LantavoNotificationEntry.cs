namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A notification: the e-mail (recipients, subject, text) sent when one of its events occurs.
    /// </summary>
    [DataContract]
    public class LantavoNotificationEntry : LantavoListEntry<LantavoNotificationEntry>
    {
        private string _subject;
        private string _text;
        private List<string> _recipients = new List<string>();
        private LantavoNotificationTypes _notifications;
        private bool _attachRawInfo;
        private long _maintenanceThreshold;

        /// <summary>Gets or sets the e-mail's subject; it can hold placeholders.</summary>
        [DataMember]
        public string Subject
        {
            get { return _subject; }
            set { SetValue(ref _subject, value, nameof(Subject)); }
        }

        /// <summary>Gets or sets the e-mail's text; it can hold placeholders.</summary>
        [DataMember]
        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value, nameof(Text)); }
        }

        /// <summary>Gets or sets the e-mail addresses the notification is sent to.</summary>
        [DataMember]
        public List<string> Recipients
        {
            get { return _recipients; }
            set { SetValue(ref _recipients, value, nameof(Recipients)); }
        }

        /// <summary>Gets or sets the events the notification is sent for.</summary>
        [DataMember]
        public LantavoNotificationTypes Notifications
        {
            get { return _notifications; }
            set { SetValue(ref _notifications, value, nameof(Notifications)); }
        }

        /// <summary>Gets or sets whether the raw accounting data is attached.</summary>
        [DataMember]
        public bool AttachRawInfo
        {
            get { return _attachRawInfo; }
            set { SetValue(ref _attachRawInfo, value, nameof(AttachRawInfo)); }
        }

        /// <summary>Gets or sets how far the total counter runs before a counter notification is sent again.</summary>
        [DataMember]
        public long MaintenanceThreshold
        {
            get { return _maintenanceThreshold; }
            set { SetValue(ref _maintenanceThreshold, value, nameof(MaintenanceThreshold)); }
        }
    }
}
