// Stand-in for the print service client: its graphics engine worker.
namespace Lantavo.Stubs.PrintService
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Ipc;
    using De.Lantavo.Server.Logic;

    /// <summary>
    /// A graphics engine worker (<c>De.Lantavo.Ipc.exe</c>) started as the server starts its workers, on a pipe of
    /// its own, loaded with the engine; it runs one command at a time.
    /// </summary>
    internal sealed class GraphicsEngineWorker : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);
        private readonly NamedPipeServerStream _pipe;
        private readonly Process _process;
        private readonly BlockingCollection<LantavoIpcCommandBase> _replies = new BlockingCollection<LantavoIpcCommandBase>();

        /// <summary>Starts the worker and loads the engine with the given folder as its data and debug folder.</summary>
        /// <param name="folder">The engine's data folder.</param>
        public GraphicsEngineWorker(string folder)
        {
            string pipeId = "lantavo-print-" + Guid.NewGuid().ToString("N");
            _pipe = new NamedPipeServerStream(pipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            _process = LantavoGraphicsCoreCommandManager.StartWorkerProcess(pipeId);
            if (!_pipe.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                throw new TimeoutException("The graphics engine worker did not connect.");
            }

            new Thread(Read) { IsBackground = true, Name = "Graphics engine worker " + pipeId }.Start();
            var init = new LantavoIpcCommandInit
            {
                Info = Guid.NewGuid(),
                GraphicsEnginePath = AppDomain.CurrentDomain.BaseDirectory,
                GraphicsEngineDataPath = folder,
                GraphicsEngineDebugPath = string.Empty,
                MaximumTextRenderSize = 200,
            };
            if (!(Run(init, null) is LantavoIpcReplyCommandFinished finished) || !finished.Success)
            {
                Dispose();
                throw new InvalidOperationException("The graphics engine could not be loaded.");
            }
        }

        /// <summary>
        /// Sends a command and waits for its end: a command finished, print finished or error reply.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="progress">Takes the command's progress; may be null.</param>
        /// <returns>The reply that ended the command.</returns>
        public LantavoIpcCommandBase Run(LantavoIpcCommandBase command, Action<double> progress)
        {
            LantavoIpcSerializer.Write(_pipe, command);
            while (_replies.TryTake(out var reply, Timeout))
            {
                if (reply.Info != command.Info)
                {
                    continue;
                }

                if (reply is LantavoIpcReplyProgress replyProgress)
                {
                    progress?.Invoke(replyProgress.Progress);
                }
                else if (reply is LantavoIpcReplyCommandFinished || reply is LantavoIpcReplyPrintFinished || reply is LantavoIpcReplyError)
                {
                    return reply;
                }
            }

            throw new TimeoutException("The graphics engine worker did not end the command.");
        }

        /// <summary>Closes the pipe, which ends the worker.</summary>
        public void Dispose()
        {
            _pipe.Dispose();
            if (!_process.WaitForExit(15000))
            {
                _process.Kill();
            }

            _process.Dispose();
        }

        private void Read()
        {
            try
            {
                LantavoIpcCommandBase reply;
                while ((reply = LantavoIpcSerializer.Read(_pipe)) != null)
                {
                    _replies.Add(reply);
                }
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
