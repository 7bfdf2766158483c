/*
 * Checks the Dorrelor connect manager. It takes the host printer's serial number and the id scope
 * from settings, makes a connector through an injected factory, uploads through it, and keeps a
 * key code in step between the license manager and the cloud. The fakes answer the printer and
 * setting lookups. Start injects a factory whose TestConnector writes each call into a shared log.
 * Expect and Next read that log in order with a timeout, because the manager does its work off the
 * test thread. Uploads and CloudKeyCode set what the next connector reports.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    public sealed class DorrelorConnectManagerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for each log read; a read returns as soon as an entry arrives.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly LantavoServerSetting _serverSetting = new LantavoServerSetting();
        private readonly LantavoLicenseManager _licenseManager = new LantavoLicenseManager();
        private readonly LantavoInstalledPrinter _printer = new LantavoInstalledPrinter { Id = 1 };
        /// <summary>
        /// Filled from the manager's background work and drained by the test thread, so it must be
        /// thread-safe.
        /// </summary>
        private readonly BlockingCollection<string> _log = new BlockingCollection<string>();
        private readonly InterfaceFake<ILantavoTargetManager> _targets = new InterfaceFake<ILantavoTargetManager>();
        private readonly InterfaceFake<ILantavoSettingManager> _settings = new InterfaceFake<ILantavoSettingManager>();
        private LantavoDorrelorConnectManager _manager;

        public DorrelorConnectManagerTests()
        {
            // The feature is switched on and a serial number the manager accepts is set, so a
            // connector can be made by default.
            _serverSetting.SystemSetting.UseDorrelorConnect = true;
            _serverSetting.SystemSettingStatic.IdScope = "0ne00000001";
            _printer.PrinterStateInfo.ProductInfo.SerialNumber = "12345678";
            _targets.Answer("get_HostPrinter", _ => _printer);
            _settings.Answer("get_ServerSetting", _ => _serverSetting);
        }

        /// <summary>What the cloud does, as the manager sees it through a connector.</summary>
        private Func<string, bool> Uploads { get; set; } = _ => true;

        /// <summary>
        /// The key code the next connector reports as desired by the cloud; null unless a test sets
        /// it.
        /// </summary>
        private string CloudKeyCode { get; set; }

        /// <summary>
        /// The latest connector made, used to push key codes as the cloud would.
        /// </summary>
        private TestConnector Last { get; set; }

        public void Dispose()
        {
            // _manager stays null until a test creates one.
            _manager?.Dispose();
        }

        [Fact]
        public void WithoutTheMakersEnrollmentKeysNoConnectorComesUpAndNoKeyCodeIsTaken()
        {
            var made = new BlockingCollection<(int psn, string idScope, IDorrelorConnectConnector connector)>();
            // This factory uses the real connector creation. Without enrollment keys it returns
            // null, as the recorded tuple shows.
            _manager = new LantavoDorrelorConnectManager(_targets.Object, _licenseManager, _settings.Object, (psn, idScope) =>
            {
                var connector = DorrelorConnectConnector.Create(psn, idScope);
                made.Add((psn, idScope, connector));
                return connector;
            });

            _manager.UploadData("{}");

            Assert.True(made.TryTake(out var first, Wait));
            // The serial number reaches the factory as the number 12345678, together with the
            // configured id scope. Because no connector exists, no key code reaches the license
            // manager.
            Assert.Equal((12345678, "0ne00000001", null), first);
            Assert.Null(_licenseManager.LicenseData.KeyCode);
        }

        [Fact]
        public void UploadsGoOutInOrderAndTheCloudKeyCodeReplacesTheLocalOne()
        {
            _licenseManager.UpdateLicense("LOCAL");
            CloudKeyCode = "CLOUD";
            Start();

            _manager.UploadData("a");
            _manager.UploadData("b");

            // The connector is made on the first upload. Before that upload it reports the cloud's
            // key code through the twin, and CLOUD replaces the locally installed LOCAL.
            Expect("make 12345678", "twin CLOUD", "upload a");
            Assert.Equal("CLOUD", _licenseManager.LicenseData.KeyCode);
            Assert.False(_licenseManager.IsFeatureLicensed(0));
            // The second upload is only required to appear among the next two entries, not at a
            // fixed position.
            Assert.Contains("upload b", new[] { Next(), Next() });

            // A key code the cloud pushes later is taken and reported back; an empty one changes nothing.
            Last.Push(string.Empty);
            Last.Push("NEWER");
            // Only NEWER produces a twin report. The empty push before it leaves no log entry.
            Expect("twin NEWER");
            Assert.Equal("NEWER", _licenseManager.LicenseData.KeyCode);

            // A key code installed here is reported to the cloud.
            _licenseManager.UpdateLicense("MINE");
            // A key code installed locally through UpdateLicense is reported through the current
            // connector without any upload.
            Expect("twin MINE");
        }

        [Fact]
        public void AFailedUploadIsTriedOnceMoreOnANewConnectorThenDropped()
        {
            // Only the payload "bad" fails.
            Uploads = payload => payload != "bad";
            Start();

            _manager.UploadData("bad");
            // The first failure disposes the connector and retries on a new one. The second
            // failure drops the payload and disposes that connector too. With CloudKeyCode null,
            // each twin report logs an empty key code.
            Expect("make 12345678", "twin ", "upload bad", "dispose", "make 12345678", "twin ", "upload bad", "dispose");

            Uploads = _ => true;
            _manager.UploadData("good");
            // The next upload makes a fresh connector, since none is kept after the drop.
            Expect("make 12345678", "twin ", "upload good");
        }

        [Fact]
        public void NoConnectorForAnInvalidSerialNumberOrWhenSwitchedOff()
        {
            Start();
            // Neither 10000000 nor the non-numeric PSN gives a connector; 12345679 does.
            _printer.PrinterStateInfo.ProductInfo.SerialNumber = "10000000";
            _manager.UploadData("x");
            AssertNothingHappens();
            _printer.PrinterStateInfo.ProductInfo.SerialNumber = "PSN";
            _manager.UploadData("y");
            AssertNothingHappens();
            _printer.PrinterStateInfo.ProductInfo.SerialNumber = "12345679";
            _manager.UploadData("z");
            Expect("make 12345679", "twin ", "upload z");

            // Switching the setting off disposes the live connector without any further upload,
            // and later uploads make no connector.
            _serverSetting.SystemSetting.UseDorrelorConnect = false;
            Expect("dispose");
            Assert.False(_manager.UseDorrelorConnect);
            _manager.UploadData("w");
            AssertNothingHappens();
        }

        private void Start()
        {
            // Each connector starts with the current CloudKeyCode as its desired key code and is
            // kept in Last.
            _manager = new LantavoDorrelorConnectManager(_targets.Object, _licenseManager, _settings.Object, (psn, idScope) =>
            {
                _log.Add("make " + psn);
                return Last = new TestConnector(this) { DesiredKeyCode = CloudKeyCode };
            });
        }

        private void AssertNothingHappens()
        {
            // Waits half a second. Any entry that appears fails the test and is shown as the
            // failure message.
            Assert.False(_log.TryTake(out var entry, TimeSpan.FromMilliseconds(500)), entry);
        }

        private string Next()
        {
            Assert.True(_log.TryTake(out var entry, Wait));
            return entry;
        }

        private void Expect(params string[] entries)
        {
            foreach (var entry in entries)
            {
                Assert.Equal(entry, Next());
            }
        }

        /// <summary>
        /// Logs each call into the test's log and reports upload success from the test's Uploads
        /// rule.
        /// </summary>
        private sealed class TestConnector : IDorrelorConnectConnector
        {
            private readonly DorrelorConnectManagerTests _test;

            public TestConnector(DorrelorConnectManagerTests test)
            {
                _test = test;
            }

            public event EventHandler<DesiredKeyCodeChangedEventArgs> DesiredKeyCodeChanged;

            public string DesiredKeyCode { get; set; }

            public Task<bool> UploadData(string payload)
            {
                _test._log.Add("upload " + payload);
                return Task.FromResult(_test.Uploads(payload));
            }

            public Task<bool> SetDeviceTwin(string keyCode)
            {
                _test._log.Add("twin " + keyCode);
                // Twin reports always succeed.
                return Task.FromResult(true);
            }

            /// <summary>
            /// Sets the desired key code and raises the change event, as the cloud would.
            /// </summary>
            public void Push(string keyCode)
            {
                DesiredKeyCode = keyCode;
                DesiredKeyCodeChanged?.Invoke(this, new DesiredKeyCodeChangedEventArgs(keyCode));
            }

            public void Dispose()
            {
                _test._log.Add("dispose");
            }
        }
    }
}
