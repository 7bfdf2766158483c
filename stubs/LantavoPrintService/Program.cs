// Stand-in for the print service client, which is not in the first commit: a plain print service that logs on to the
// server, reports one printer with a folder connection and prints what the server sends it into that folder.
namespace Lantavo.Stubs.PrintService
{
    using System;
    using System.Threading;
    using De.Lantavo.Common;

    /// <summary>
    /// <c>LantavoPrintService.exe &lt;server address&gt; &lt;output folder&gt; [&lt;model&gt;]</c>: runs the print service until
    /// Ctrl+C or the server's shutdown.
    /// </summary>
    public static class Program
    {
        /// <summary>The model the stand-in detects when none is given: the printer definition shipped with the server.</summary>
        public const string DefaultModel = "FolderPrinter";

        /// <summary>Runs the print service.</summary>
        /// <param name="args">The server's address, the output folder and optionally the model.</param>
        /// <returns>0, or 1 for a wrong command line.</returns>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !Uri.TryCreate(args[0], UriKind.Absolute, out var address))
            {
                Console.Error.WriteLine("usage: LantavoPrintService.exe net.tcp://<host>:<port>/LantavoServer <output folder> [<model>]");
                return 1;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (var printService = new PrintService(address, args[1], args.Length > 2 ? args[2] : DefaultModel))
            {
                printService.Start();
                WaitHandle.WaitAny(new[] { stop.WaitHandle, printService.Shutdown });
                LantavoTracer.TraceInfo("The print service ends.");
            }

            return 0;
        }
    }
}
