/*
 * Runs the notification manager against a local SMTP server and a printer whose state object the
 * tests change directly. Each test starts managers through Start, which wires a fake target
 * manager answering with that printer. Mails are read back from the SMTP server, parsed with
 * MimeKit. The tests cover state-driven and job-driven mails, the maintenance counter threshold
 * persisted across a restart, and test mails that report the server's reply code.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using MimeKit;
    using Xunit;

    [Collection(ServerData.Collection)]
    public sealed class NotificationManagerTests : IDisposable
    {
        /// <summary>
        /// Local SMTP server; every mail the managers send lands in its Messages, and its port goes
        /// into the SMTP setting.
        /// </summary>
        private readonly SmtpServer _smtp = new SmtpServer();
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly InterfaceFake<ILantavoJobManager> _jobs = new InterfaceFake<ILantavoJobManager>();
        /// <summary>
        /// Every started manager, so Dispose releases those the test did not dispose itself.
        /// </summary>
        private readonly List<LantavoNotificationManager> _managers = new List<LantavoNotificationManager>();

        public NotificationManagerTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // Points the server's mail setting at the local SMTP server. Clearing ServerName later
            // stops all mail.
            _settingManager.ServerSetting.SystemSetting.SmtpSetting = new LantavoSmtpSetting { ServerName = "127.0.0.1", PortNumber = _smtp.Port, SenderName = "server@lantavo.test" };
            _settingManager.ServerSetting.SystemSetting.DealerInfoSetting.Name = "Dealer Ltd";
            Directory.CreateDirectory(_settingManager.ServerSetting.DatabaseDirectory);
        }

        public void Dispose()
        {
            _managers.ForEach(x => x.Dispose());
            _sessionManager.Dispose();
            _smtp.Dispose();
        }

        private static LantavoInstalledPrinter Printer()
        {
            // An online printer with one cartridge, Black at index 1, and an OpenApi state, so the
            // counter can be set.
            var printer = new LantavoInstalledPrinter { Id = 7, DisplayName = "Plotter 1", PrinterStateInfo = new LantavoPrinterStateInfo() };
            printer.PrinterStateInfo.BidiState.State = LantavoBidiState.Online;
            printer.PrinterStateInfo.ColorantCartridges.Add(new LantavoColorantCartridge { Index = 1, Name = "Black" });
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi();
            return printer;
        }

        private LantavoNotificationManager Start(LantavoInstalledPrinter printer)
        {
            // The fake answers HostPrinter with the given printer, so the manager watches that
            // printer's state object.
            var targets = new InterfaceFake<ILantavoTargetManager>().Answer("get_HostPrinter", _ => printer);
            var manager = new LantavoNotificationManager(_sessionManager, _settingManager, targets.Object, _jobs.Object,
                new InterfaceFake<ILantavoAccountingLogManager>().Object, new LantavoCallbackManager(_sessionManager),
                new InterfaceFake<ILantavoUserAccountingProvider>().Object, new LantavoEmailSender(), new InterfaceFake<ILantavoLicenseManager>().Object,
                new InterfaceFake<ILantavoDorrelorConnectManager>().Object);
            _managers.Add(manager);
            manager.Initialize();
            return manager;
        }

        /// <summary>
        /// The empty recipient is dropped, so mail goes to anna only. The threshold of 1000 applies
        /// to counter notifications.
        /// </summary>
        private static LantavoNotificationEntry Entry(LantavoNotificationTypes types) => new LantavoNotificationEntry
        {
            DisplayName = "Service", IsActive = true, TagType = LantavoTagType.User, Notifications = types, MaintenanceThreshold = 1000,
            Recipients = new List<string> { "anna@lantavo.test", "" }, Subject = "[Printer name]: [Event]", Text = "Call [Dealer].",
        };

        private MimeMessage[] WaitForMessages(int count, int seconds = 15)
        {
            // Waits for at least count messages, then 300 ms more so that extra mails arrive and
            // an exact count can catch them.
            SpinWait.SpinUntil(() => _smtp.Messages.Length >= count, TimeSpan.FromSeconds(seconds));
            Thread.Sleep(300);
            return _smtp.Messages.Select(x => MimeMessage.Load(x)).ToArray();
        }

        [Fact]
        public void AnEmptyTonerAndANewPendingJobAreMailedWithTheirPlaceholdersExpandedAndAnUnchangedStateIsNot()
        {
            LantavoInstalledPrinter printer = Printer();
            LantavoNotificationManager manager = Start(printer);
            manager.AddUpdatePresets(new[] { Entry(LantavoNotificationTypes.TonerEmpty | LantavoNotificationTypes.PrintOrScanFinishedProcessing) });

            var reported = new LantavoPrinterStateInfo();
            reported.ColorantCartridges.Add(new LantavoColorantCartridge { Index = 1, Name = "Black", State = { Errors = LantavoCartridgeErrors.Empty } });
            // Merging a state with an empty Black cartridge into the watched printer raises the
            // TonerEmpty mail.
            printer.PrinterStateInfo.Merge(reported, LantavoUpdateMode.InternalWithPlus);
            MimeMessage mail = WaitForMessages(1).Single();
            // "[Printer name]" and "[Event]" are expanded in the subject and "[Dealer]" in the
            // body.
            Assert.Equal("Plotter 1: The toner Black is empty.", mail.Subject);
            Assert.Equal("anna@lantavo.test", mail.To.Mailboxes.Single().Address);
            Assert.Contains("Call Dealer Ltd.", mail.TextBody);

            // A toner-low warning is not a subscribed type, so it adds no mail; the next check
            // counts exactly two.
            printer.PrinterStateInfo.ColorantCartridges[0].State.Warnings = LantavoCartridgeWarnings.TonerLow;
            var added = (EventHandler<NotifyCollectionChangedEventArgs>)_jobs.Calls.ToArray().Single(x => x.name == "add_PendingJobsCollectionChanged").args[0];
            // A job added to the pending jobs, raised through the handler the manager attached to
            // the fake job manager.
            added(_jobs.Object, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new LantavoJobItemSubset { Id = 5 }));
            Assert.Equal(new[] { "Plotter 1: A new job was received.", "Plotter 1: The toner Black is empty." }, WaitForMessages(2).Select(x => x.Subject).OrderBy(x => x));
            // The manager looks up the new job's data by its id, 5.
            Assert.Equal(5L, (long)_jobs.Calls.ToArray().Single(x => x.name == nameof(ILantavoJobManager.GetBasicJobData)).args[0]);
        }

        [Fact]
        public void TheCounterOfTheLastMailIsKeptAcrossARestartSoTheThresholdCountsFromItAndNothingGoesOutWithoutAMailServer()
        {
            LantavoInstalledPrinter printer = Printer();
            Start(printer).AddUpdatePresets(new[] { Entry(LantavoNotificationTypes.Counter) });
            // From a counter of 0, 1500 passes the threshold of 1000, so one mail goes out.
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.TotalCounter = 1500;
            Assert.Single(WaitForMessages(1));
            _managers[0].Dispose();

            LantavoInstalledPrinter restarted = Printer();
            // A fresh printer with a new manager, which must take the last mailed counter, 1500,
            // from the stored file.
            Start(restarted);
            LantavoOpenApiCounters counter = restarted.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter;
            // 2000 - 1500 = 500 is under the threshold, so no mail.
            counter.TotalCounter = 2000;
            // 2600 - 1500 = 1100 passes it, so the second mail goes out; a base of 0 would have
            // mailed at 2000 already.
            counter.TotalCounter = 2600;
            Assert.Equal(2, WaitForMessages(2).Length);

            _settingManager.ServerSetting.SystemSetting.SmtpSetting.ServerName = null;
            // The threshold is passed again, but with no mail server set nothing is sent within
            // the two seconds waited.
            counter.TotalCounter = 4000;
            Assert.Equal(2, WaitForMessages(3, 2).Length);
            Assert.True(File.Exists(Path.Combine(_settingManager.ServerSetting.DatabaseDirectory, LantavoNotificationManager.SENT_NOTIFICATIONS_FILE_NAME)));
        }

        [Fact]
        public void ATestOfANotificationReportsTheMailServersAnswerToTheClient()
        {
            var client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
            _sessionManager.LogOn(client);
            LantavoNotificationManager manager = Start(Printer());
            LantavoNotificationEntry entry = Entry(LantavoNotificationTypes.TonerEmpty);
            Guid interaction = Guid.NewGuid();

            // The test mail goes to anna and is accepted; the SMTP reply code is reported back to
            // the client.
            manager.SendTestNotificationEmail(client.ClientId, interaction, entry);
            Assert.True(client.Callbacks.TryTake(out var sent, 15000));
            entry.Recipients = new List<string> { "nobody@lantavo.test" };
            // The same interaction id with a recipient the SMTP server refuses.
            manager.SendTestNotificationEmail(client.ClientId, interaction, entry);
            Assert.True(client.Callbacks.TryTake(out var refused, 15000));

            // The report names the interaction and carries the server's reply code, 250 for an
            // accepted mail.
            Assert.Equal(("ServiceCallbackReportTestEmailResult", interaction, 250), (sent.name, (Guid)sent.args[0], (int)sent.args[1]));
            Assert.Equal(550, (int)refused.args[1]);
            // Only the accepted test mail is delivered. A test mail carries no cartridge, so the
            // toner name is "unknown toner".
            Assert.Equal("Plotter 1: The toner unknown toner is empty.", WaitForMessages(1).Single().Subject);
        }
    }
}
