/*
 * Runs a started server end to end with a local SMTP server that captures mails, a generic client
 * and a print-service client. The print service reports a detected printer, and the server answers
 * with an `OnServiceAddPrinter` callback carrying that printer. The tests then push printer state
 * reports and observe the power state the clients receive, whether a medium counts as loaded, and
 * which notification mails are sent. The collection attribute keeps these tests from running in
 * parallel with the persistence tests.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using MimeKit;
    using Xunit;

    /// <summary>
    /// The listeners of the host printer through the server's start: a print-service session of the test reports the
    /// model of the shipped folder printer definition, the server installs it as its host printer, the power save and
    /// the notifications take it, and the media and the notifications follow the state it reports.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class HostPrinterListenerTests : IDisposable
    {
        /// <summary>
        /// Captures the mails the server sends; its port is written into the server's SMTP
        /// settings.
        /// </summary>
        private readonly SmtpServer _smtp = new SmtpServer();
        private readonly StartedServer _server = new StartedServer();
        private readonly ServiceClient _printService;
        private readonly ServiceClient _client;

        public HostPrinterListenerTests()
        {
            _client = new ServiceClient(_server.Host.Address);
            _client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
            _printService = new ServiceClient(_server.Host.Address);
            _printService.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.PrintService);
            // Reported by the session that logged on as print service.
            _printService.Channel.ServiceInformServerOnDetectedPrinter("FolderPrinter");
        }

        public void Dispose()
        {
            _client.Dispose();
            _printService.Dispose();
            _server.Dispose();
            _smtp.Dispose();
        }

        [Fact]
        public void APowerStateThePrinterReportsReachesTheClientsAndATestNotificationNamesThePrinter()
        {
            // The printer comes from the first argument of the add-printer callback.
            var printer = ((LantavoPrinterChangedEventArgs)_printService.Next(nameof(ILantavoServiceCallback.OnServiceAddPrinter))[0]).Printer;
            var state = new LantavoPrinterStateInfo();
            // A printer that does not respond.
            state.BidiState.State = LantavoBidiState.NoResponse;
            _printService.Channel.ServiceUpdatePrinterStateInfo(state, printer.Id);
            // Takes power-state callbacks one after another until one reports `ColdSleep`; states
            // reported before it are skipped.
            while ((LantavoPrinterPowerState)_client.Next(nameof(ILantavoServiceCallback.ServiceCallbackPrinterPowerStateChanged))[0] != LantavoPrinterPowerState.ColdSleep)
            {
            }

            // The server's own answer agrees with the state it broadcast.
            Assert.Equal(LantavoPrinterPowerState.ColdSleep, _client.Channel.ServiceGetPrinterPowerState());

            // Points the server at the local SMTP server on loopback.
            _server.Setting.SystemSetting.SmtpSetting = new LantavoSmtpSetting { ServerName = "127.0.0.1", PortNumber = _smtp.Port, SenderName = "server@lantavo.test" };
            // `TonerEmpty` is the event of the test mail; the subject combines the printer name
            // and event placeholders.
            var entry = new LantavoNotificationEntry
            {
                DisplayName = "Service", IsActive = true, TagType = LantavoTagType.User, Notifications = LantavoNotificationTypes.TonerEmpty,
                Recipients = new List<string> { "anna@lantavo.test" }, Subject = "[Printer name]: [Event]", Text = "Call [Dealer].",
            };
            _client.Channel.ServiceSendTestNotificationEmail(Guid.NewGuid(), entry);
            // The second argument of the result is the SMTP reply code, and 250 means the mail was
            // accepted.
            Assert.Equal(250, (int)_client.Next(nameof(ILantavoServiceCallback.ServiceCallbackReportTestEmailResult))[1]);
            // A non-empty display name is what makes the following prefix check meaningful.
            Assert.NotEmpty(printer.DisplayName);
            // The printer name placeholder became the printer's display name, and the event
            // placeholder became text beginning with "The toner".
            Assert.StartsWith(printer.DisplayName + ": The toner", MimeMessage.Load(_smtp.Messages.Single()).Subject);
        }

        [Fact]
        public void TheStateThePrinterReportsMarksItsLoadedMediumAndMailsItsError()
        {
            var printer = ((LantavoPrinterChangedEventArgs)_printService.Next(nameof(ILantavoServiceCallback.OnServiceAddPrinter))[0]).Printer;
            _server.Setting.SystemSetting.SmtpSetting = new LantavoSmtpSetting { ServerName = "127.0.0.1", PortNumber = _smtp.Port, SenderName = "server@lantavo.test" };
            var entry = new LantavoNotificationEntry
            {
                DisplayName = "State", IsActive = true, TagType = LantavoTagType.User, Notifications = LantavoNotificationTypes.PrinterError | LantavoNotificationTypes.PrinterColdStart,
                Recipients = new List<string> { "anna@lantavo.test" }, Subject = "[Event]", Text = "[Printer name]",
            };
            // Waits until the notification entry is stored before any state report can trigger it.
            _client.Channel.ServiceAddUpdateNotificationsAsync(new[] { entry }).Wait();
            // The printer's first medium; `Loaded` asks the server again on each call.
            var medium = _client.Channel.ServiceGetMediaInfoSubsetsByTargetId(printer.Id).First().Identifier.MediaId;
            bool Loaded() => _client.Channel.ServiceGetMediaInfoSubsetsByTargetId(printer.Id).Single(x => x.Identifier.MediaId == medium).IsLoaded;

            // A report without errors and with this medium loaded marks it loaded and sends no
            // mail.
            Report(printer.Id, LantavoPrinterErrors.None, medium.ToString());
            Assert.True(Loaded());
            Assert.Empty(_smtp.Messages);

            // The error matches the `PrinterError` notification; the mail arrives on its own
            // schedule, so its arrival is polled for up to 10 seconds.
            Report(printer.Id, LantavoPrinterErrors.CounterMismatch, medium.ToString());
            Assert.True(SpinWait.SpinUntil(() => _smtp.Messages.Length == 1, TimeSpan.FromSeconds(10)), "no mail");
            Assert.StartsWith("The printer reports an error", MimeMessage.Load(_smtp.Messages.Single()).Subject);

            // A cold start matches `PrinterColdStart` and produces a second mail.
            Report(printer.Id, LantavoPrinterErrors.ColdStart, medium.ToString());
            Assert.True(SpinWait.SpinUntil(() => _smtp.Messages.Length == 2, TimeSpan.FromSeconds(10)), "no cold start mail");

            // A report with a different medium id leaves the known medium no longer loaded.
            Report(printer.Id, LantavoPrinterErrors.None, "999");
            Assert.False(Loaded());
        }

        /// <summary>The print service reports the printer online with these errors and a roll of that medium.</summary>
        private void Report(long printerId, LantavoPrinterErrors errors, string mediaId)
        {
            // Builds a state with one installed roll feeder whose loaded medium has the given id.
            var state = new LantavoPrinterStateInfo();
            state.BidiState.State = LantavoBidiState.Online;
            state.State.Errors = errors;
            state.Feeders.Add(new LantavoFeeder
            {
                Type = LantavoFeederType.Roll, Installed = new LantavoFeederInstalled { Installed = true },
                LoadedMedia = new LantavoLoadedMedia { MediaIdBidi = new LantavoMediaIdBidi { MediaId = mediaId }, MediaSize = new LantavoMediaSize { X = 914, CutType = LantavoMediaCutType.Roll } },
            });
            _printService.Channel.ServiceUpdatePrinterStateInfo(state, printerId);
        }
    }
}
