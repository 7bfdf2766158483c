namespace Lantavo.Tests.Server
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>
    /// The print-service stand-in (stubs/LantavoPrintService) as its own process, logged on to a started server and
    /// printing into <see cref="Output"/> below a folder of the test; the folder goes with it.
    /// </summary>
    internal sealed class PrintServiceProcess : IDisposable
    {
        private readonly StartedServer _server;
        private readonly Process _process;

        public PrintServiceProcess(StartedServer server, string name)
        {
            _server = server;
            Folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LantavoPrintService.exe");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {server.Host.Address} \"{Output}\"") { UseShellExecute = false });
        }

        /// <summary>The test's folder.</summary>
        public string Folder { get; }

        /// <summary>The folder the stand-in prints into.</summary>
        public string Output => Path.Combine(Folder, "out");

        /// <summary>Waits until the host printer the stand-in reports is available with its roll.</summary>
        public void WaitForPrinter(TimeSpan wait)
        {
            var printer = _server.Get<ILantavoTargetManager>();
            Assert.True(SpinWait.SpinUntil(() => printer.HostPrinter?.IsAvailable == true && printer.HostPrinter.PrinterStateInfo.Feeders.Any(), wait), "no printer");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit(10000);
            _process.Dispose();
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
