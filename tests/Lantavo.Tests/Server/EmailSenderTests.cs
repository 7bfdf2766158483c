/*
 * Checks mail sending against an SMTP server that runs in the test on a local port. The received
 * message is then parsed with MimeKit. Each test gets its own server and its own temp attachment
 * path, and Dispose removes both. DoSendEmail returns a status: the success constant, the server's
 * reply code for a refused recipient, or 451 when the connection or the log-on fails.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Server;
    using MimeKit;
    using Xunit;

    public sealed class EmailSenderTests : IDisposable
    {
        private readonly SmtpServer _smtp = new SmtpServer();
        private readonly string _attachment = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            _smtp.Dispose();
            // File.Delete ignores a missing file, so the second test, which never writes the
            // attachment, also disposes without error.
            File.Delete(_attachment);
        }

        /// <summary>
        /// Settings without a user name or password; the second test adds both to make the log-on
        /// fail.
        /// </summary>
        private LantavoSmtpSetting Setting(int port) => new LantavoSmtpSetting
        {
            ServerName = "127.0.0.1",
            PortNumber = port,
            SenderName = "server@lantavo.test",
        };

        [Fact]
        public void AMailWithItsAttachmentReachesTheServerAndAMissingFileIsLeftOut()
        {
            File.WriteAllText(_attachment, "job;area\n1;2.5\n");
            // This path is never created, to show that a missing attachment is skipped instead of
            // failing the send.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            int status = new LantavoEmailSender().DoSendEmail(
                new[] { "anna@lantavo.test", "ben@lantavo.test" }, "Meter report", "Counter: 42\nArea: 2.5 m²",
                new[] { _attachment, missing }, Setting(_smtp.Port));

            Assert.Equal(LantavoEmailSender.SmtpResultSuccess, status);
            MimeMessage message = MimeMessage.Load(Assert.Single(_smtp.Messages));
            Assert.Equal("Meter report", message.Subject);
            Assert.Equal("server@lantavo.test", message.From.Mailboxes.Single().Address);
            Assert.Equal(new[] { "anna@lantavo.test", "ben@lantavo.test" }, message.To.Mailboxes.Select(x => x.Address));
            // Each body line comes back indented by two spaces. Line ends are normalized before
            // comparing.
            Assert.Equal("  Counter: 42\n  Area: 2.5 m²", message.TextBody.Replace("\r\n", "\n").TrimEnd('\n'));
            MimePart attachment = Assert.Single(message.Attachments.OfType<MimePart>());
            Assert.Equal(Path.GetFileName(_attachment), attachment.FileName);
            using (var content = new MemoryStream())
            {
                attachment.Content.DecodeTo(content);
                Assert.Equal(File.ReadAllBytes(_attachment), content.ToArray());
            }
        }

        [Fact]
        public void ARefusedRecipientGivesTheServersReplyCodeAndAFailedConnectionOrLogOnGives451()
        {
            var sender = new LantavoEmailSender();
            LantavoSmtpSetting withUser = Setting(_smtp.Port);
            withUser.UserName = "anna";
            withUser.Password = "secret";

            // The server refuses this recipient with 550, and that code is returned as is.
            Assert.Equal(550, sender.DoSendEmail(new[] { "nobody@lantavo.test" }, "Test", "Text", new string[0], Setting(_smtp.Port)));
            // A port the server does not listen on makes the connection fail, and the failure is
            // reported as 451.
            Assert.Equal(451, sender.DoSendEmail(new[] { "anna@lantavo.test" }, "Test", "Text", new string[0], Setting(SmtpServer.FreePort())));
            Assert.Equal(451, sender.DoSendEmail(new[] { "anna@lantavo.test" }, "Test", "Text", new string[0], withUser));
            // None of the three attempts delivered a message.
            Assert.Empty(_smtp.Messages);
        }
    }
}
