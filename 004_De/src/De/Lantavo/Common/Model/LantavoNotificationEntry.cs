namespace De.Lantavo.Common.Model
{
    using System;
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
        private bool _includeJobOwner;
        private LantavoEmailSendingInterval _emailSendingInterval = LantavoEmailSendingInterval.Monthly;
        private int _emailSendingDayOfMonth = 1;
        private DayOfWeek _emailSendingWeekday = DayOfWeek.Monday;
        private TimeSpan _emailSendingTime;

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

        /// <summary>Gets or sets whether a job's notification also goes to the job's owner.</summary>
        [DataMember]
        public bool IncludeJobOwner
        {
            get { return _includeJobOwner; }
            set { SetValue(ref _includeJobOwner, value, nameof(IncludeJobOwner)); }
        }

        /// <summary>Gets or sets how often a metered notification is sent.</summary>
        [DataMember]
        public LantavoEmailSendingInterval EmailSendingInterval
        {
            get { return _emailSendingInterval; }
            set { SetValue(ref _emailSendingInterval, value, nameof(EmailSendingInterval)); }
        }

        /// <summary>Gets or sets the day of the month a monthly notification is sent on (the month's last day when it is shorter).</summary>
        [DataMember]
        public int EmailSendingDayOfMonth
        {
            get { return _emailSendingDayOfMonth; }
            set { SetValue(ref _emailSendingDayOfMonth, value, nameof(EmailSendingDayOfMonth)); }
        }

        /// <summary>Gets or sets the weekday a weekly notification is sent on.</summary>
        [DataMember]
        public DayOfWeek EmailSendingWeekday
        {
            get { return _emailSendingWeekday; }
            set { SetValue(ref _emailSendingWeekday, value, nameof(EmailSendingWeekday)); }
        }

        /// <summary>Gets or sets the time of day a metered notification is sent at.</summary>
        [DataMember]
        public TimeSpan EmailSendingTime
        {
            get { return _emailSendingTime; }
            set { SetValue(ref _emailSendingTime, value, nameof(EmailSendingTime)); }
        }

        /// <summary>
        /// Gives the first sending time of the schedule after the day a metered notification was last sent: the
        /// next day, the next sending weekday or the sending day of the next month, at the sending time.
        /// </summary>
        /// <param name="lastSendingDate">When the notification was last sent; <see cref="DateTime.MinValue"/> for never.</param>
        public DateTime NextMeteredEmailSendingTime(DateTime lastSendingDate)
        {
            DateTime day = lastSendingDate.Date;
            switch (EmailSendingInterval)
            {
                case LantavoEmailSendingInterval.Daily:
                    day = day.AddDays(1);
                    break;
                case LantavoEmailSendingInterval.Weekly:
                    day = day.AddDays(1);
                    while (day.DayOfWeek != EmailSendingWeekday)
                    {
                        day = day.AddDays(1);
                    }

                    break;
                default:
                    var month = new DateTime(day.Year, day.Month, 1).AddMonths(1);
                    day = month.AddDays(Math.Min(Math.Max(EmailSendingDayOfMonth, 1), DateTime.DaysInMonth(month.Year, month.Month)) - 1);
                    break;
            }

            return day + EmailSendingTime;
        }
    }
}
