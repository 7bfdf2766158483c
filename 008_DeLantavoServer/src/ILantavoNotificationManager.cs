/*
 * Adds read-only placeholders and two test sends to the notification presets. One send uses an
 * explicit SMTP setting, recipient and body; the other takes a notification entry.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.ObjectModel;

namespace De.Lantavo.Server
{
    public interface ILantavoNotificationManager : ILantavoPresetManager<LantavoNotificationEntry>
    {
        ReadOnlyCollection<LantavoNotificationPlaceholder> Placeholders { get; }

        void SendTestEmail(Guid clientId,
                LantavoSmtpSetting setting,
                Guid id,
                string recipient,
                string subject,
                string emailBody);

        /// <summary>
        /// Tagged with an interaction Guid rather than a free id.
        /// </summary>
        void SendTestNotificationEmail(Guid clientId,
                Guid interactionId,
                LantavoNotificationEntry notificationEntry);
    }
}
