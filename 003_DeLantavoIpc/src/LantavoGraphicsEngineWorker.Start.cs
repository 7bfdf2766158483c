namespace De.Lantavo.Ipc {
    using System;
    using System.Windows.Forms;
    using De.Lantavo.Common;

    /// <summary>
    /// The start of the graphics engine worker: the server starts it with the name of the pipe it
    /// opened for it ("De.Lantavo.Ipc.exe &lt;pipe id&gt;"); the worker runs until the pipe fails.
    /// </summary>
    internal sealed partial class LantavoGraphicsEngineWorker {
        /// <summary>
        /// Connects to the pipe named by the first argument and runs the message loop that a pipe
        /// error or a failed connection ends.
        /// </summary>
        /// <param name="args">The pipe id.</param>
        /// <returns>0 after the loop ended, 1 without a pipe id.</returns>
        [STAThread]
        public static int Main(string[] args) {
            if (args.Length < 1 || string.IsNullOrWhiteSpace(args[0])) {
                Console.Error.WriteLine("Usage: De.Lantavo.Ipc.exe <pipe id>");
                return 1;
            }

            using (var worker = new LantavoGraphicsEngineWorker(args[0])) {
                Application.Run();
                LantavoTracer.TraceInfo("Worker on pipe {0} ends", args[0]);
                worker.Cleanup();
            }

            return 0;
        }

        private void Dispose(bool disposing) {
            if (!this._disposed && disposing) {
                this._gffCore?.Dispose();
                this._client.Dispose();
            }

            this._disposed = true;
        }
    }
}
