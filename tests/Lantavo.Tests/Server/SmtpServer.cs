/*
 * Runs an SMTP server for tests: aiosmtpd in a Python process on the loopback address, with a
 * handler module written into a fresh temporary folder. The constructor picks a free port, starts
 * the process and blocks until the port accepts connections. Messages lists the stored mails in
 * order of creation. Dispose kills the process and deletes the folder.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Debian's aiosmtpd on 127.0.0.1 at a free port. It stores each message it takes in a folder and
    /// refuses recipients whose address starts with "nobody@" (550).
    /// </summary>
    internal sealed class SmtpServer : IDisposable
    {
        /// <summary>
        /// aiosmtpd loads this module through -c, and from_cli takes the message folder from the
        /// command line. Each mail is written to a .tmp file and then renamed to .eml, so Messages
        /// lists only complete files.
        /// </summary>
        private const string Handler = @"import os, uuid

class Store:
    def __init__(self, folder):
        self.folder = folder

    @classmethod
    def from_cli(cls, parser, *args):
        return cls(args[0])

    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.startswith('nobody@'):
            return '550 5.1.1 No such user'
        envelope.rcpt_tos.append(address)
        return '250 OK'

    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(self.folder, uuid.uuid4().hex)
        with open(name + '.tmp', 'wb') as f:
            f.write(envelope.original_content)
        os.rename(name + '.tmp', name + '.eml')
        return '250 Message accepted for delivery'
";

        private readonly string _directory;
        private readonly Process _process;

        public SmtpServer()
        {
            // Each instance gets its own folder, so several servers do not share messages.
            _directory = Path.Combine(Path.GetTempPath(), "lantavo-smtp-" + Guid.NewGuid().ToString("N"));
            MessageDirectory = Path.Combine(_directory, "messages");
            Directory.CreateDirectory(MessageDirectory);
            // The file name matches the module in -c lantavo_smtp.Store, and the folder is put on
            // PYTHONPATH below so the import succeeds.
            File.WriteAllText(Path.Combine(_directory, "lantavo_smtp.py"), Handler);
            Port = FreePort();

            // The fixed interpreter path is used when it exists. Otherwise python3 is looked up on
            // the PATH.
            var start = new ProcessStartInfo(File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3",
                $"-m aiosmtpd -n -l 127.0.0.1:{Port} -c lantavo_smtp.Store \"{MessageDirectory}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = _directory,
            };
            start.EnvironmentVariables["PYTHONPATH"] = _directory;
            _process = Process.Start(start);
            // The constructor returns only once the server takes connections, or it throws.
            WaitUntilListening();
        }

        public int Port { get; }

        public string MessageDirectory { get; }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port. The port number is read back and the
            // listener is stopped so the SMTP process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The paths of the messages the server took.</summary>
        public string[] Messages => Directory.GetFiles(MessageDirectory, "*.eml").OrderBy(File.GetCreationTimeUtc).ToArray();

        public void Dispose()
        {
            // The process is killed only if it is still running. The test then waits up to 5 s for
            // it to exit before the folder is deleted.
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
            _process.Dispose();
            Directory.Delete(_directory, true);
        }

        private void WaitUntilListening()
        {
            // The wait is bounded at 20 s and ends early if the process has exited. A successful
            // connect means the server is listening, and each failed attempt is retried after 100
            // ms.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < end && !_process.HasExited)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, Port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("aiosmtpd did not start on port " + Port + ".");
        }
    }
}
