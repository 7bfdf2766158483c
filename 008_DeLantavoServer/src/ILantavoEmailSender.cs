/*
 * Contract for sending one message with attachments to many recipients through the given SMTP
 * setting.
 */
using De.Lantavo.Common;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoEmailSender
    {
        int DoSendEmail(IEnumerable<string> recipients, string subject, string text, IEnumerable<string> attachmentPaths, LantavoSmtpSetting smtpSetting);
    }
}
