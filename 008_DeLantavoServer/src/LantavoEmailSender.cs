/*
 * Builds a MIME message and sends it over SMTP, reporting the outcome as an SMTP-style status code
 * instead of throwing. The flow is: check the arguments, indent the body text, attach each
 * existing file, connect with a TLS mode based on the port, optionally authenticate, then send. A
 * successful send yields 250 and a server rejection yields the server's status code. Any other
 * failure yields 451, and every outcome is traced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using De.Lantavo.Common;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Send emails including attachment.
    /// </summary>
    public class LantavoEmailSender : ILantavoEmailSender
    {
        /// <summary>
        /// Result code for successful email send.
        /// </summary>
        public static int SmtpResultSuccess { get; } = 250;

        /// <summary>
        /// Send email.
        /// </summary>
        /// <param name="recipients">The email recipients.</param>
        /// <param name="subject">The mail subject.</param>
        /// <param name="text">The text of the mail.</param>
        /// <param name="attachmentPaths">The paths to the job.</param>
        /// <param name="smtpSetting">
        /// The smtp setting required to send the mail.
        /// </param>
        public int DoSendEmail(
            IEnumerable<string> recipients,
            string subject,
            string text,
            IEnumerable<string> attachmentPaths,
            LantavoSmtpSetting smtpSetting)
        {
            // These three checks sit outside the try block, so a null argument throws to the
            // caller rather than being turned into a status code.
            if (recipients == null)
            {
                throw new ArgumentNullException("recipients");
            }

            if (attachmentPaths == null)
            {
                throw new ArgumentNullException("attachmentPaths");
            }

            if (smtpSetting == null)
            {
                throw new ArgumentNullException("smtpSetting");
            }

            var sendmailResultStatus = 0;

            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    // Each line is indented by two spaces; for example "a\nb" becomes "  a\n  b".
                    // Null or empty text is left unchanged.
                    text = "  " + text.Replace("\n", "\n  ");
                }

                using var email = new MimeMessage();
                // The sender name is used as both the display name and the address.
                email.From.Add(new MailboxAddress(smtpSetting.SenderName, smtpSetting.SenderName));
                // Each recipient string serves as both display name and address.
                email.To.AddRange(recipients.Select((x) => new MailboxAddress(x, x)));
                email.Subject = subject;

                // The mixed multipart holds the plain-text body first, followed by one part per
                // attachment.
                var body = new Multipart("mixed");

                var messageText = new TextPart(MimeKit.Text.TextFormat.Plain) { Text = text };
                body.Add(messageText);

                foreach (var jobDataPath in attachmentPaths)
                {
                    // If building the part for one path throws an argument exception, it is traced
                    // and the loop moves on to the next path.
                    try
                    {
                        // A missing file is traced and skipped, and the mail is still sent without
                        // it.
                        if (File.Exists(jobDataPath))
                        {
                            // The file content is opened as a stream, sent base64-encoded, and
                            // named by its file name without the directory.
                            MimePart attachment = new MimePart()
                            {
                                Content = new MimeContent(File.OpenRead(jobDataPath), ContentEncoding.Default),
                                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                                ContentTransferEncoding = ContentEncoding.Base64,
                                FileName = Path.GetFileName(jobDataPath)
                            };

                            body.Add(attachment);
                        }
                        else
                        {
                            LantavoTracer.TraceError(
                                "The file '{0}' cannot be added as attachment because the file does not exist.", jobDataPath);
                        }
                    }
                    catch (ArgumentNullException x)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(x);
                    }
                    catch (ArgumentException x)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(x);
                    }
                }

                email.Body = body;

                using (var client = new SmtpClient())
                {
                    // With UseSsl, port 465 uses SslOnConnect and any other port, such as 587,
                    // uses StartTls. Without UseSsl, no encryption is used.
                    var secureSocketOptions = smtpSetting.UseSsl ? (smtpSetting.PortNumber == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls) : SecureSocketOptions.None;

                    client.Connect(smtpSetting.ServerName, smtpSetting.PortNumber, secureSocketOptions);

                    // auth
                    if (!string.IsNullOrEmpty(smtpSetting.UserName))
                    {
                        // Authentication happens only when a user name is set.
                        client.Authenticate(smtpSetting.UserName, smtpSetting.Password);
                    }

                    try
                    {
                        client.Send(email);

                        sendmailResultStatus = LantavoEmailSender.SmtpResultSuccess;
                    }
                    catch (SmtpCommandException exception)
                    {
                        // A command rejected by the server returns that server's status code as an
                        // int.
                        sendmailResultStatus = (int)exception.StatusCode;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures in building the message, connecting or authenticating all end here and
                // produce 451.
                LantavoTracer.TraceException(e);

                // Transient Error Code for OS.
                sendmailResultStatus = 451;
            }
            finally
            {
                // Runs on every path, so the final code is always traced.
                LantavoTracer.TraceDev("Sending email returned status code: {0}", sendmailResultStatus);
            }

            return sendmailResultStatus;
        }
    }
}
