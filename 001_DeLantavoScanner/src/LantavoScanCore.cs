using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Ipc;
using De.Lantavo.ScanService;

namespace De.Lantavo.Scanner
{
    /// <summary>
    /// The scan core of one scanner, driven by a graphics engine worker (De.Lantavo.Ipc.exe) over a
    /// named pipe: the scanner hooks send the worker's Scanner commands, a scan request sends its Scan
    /// command, and the scan's replies (image format, rows, end) are fed into the base's hooks.
    /// </summary>
    public class LantavoScanCore : LantavoScanCoreBase
    {
        /// <summary>
        /// How long the core waits for the worker to connect and for the reply to a scanner command.
        /// </summary>
        public static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(30);

        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<LantavoIpcCommandBase>> _waitingCommands = new ConcurrentDictionary<Guid, TaskCompletionSource<LantavoIpcCommandBase>>();
        private readonly object _writeLock = new object();
        private readonly NamedPipeServerStream _pipe;
        private readonly Process _worker;
        private readonly string _additionalJobParameter;
        private readonly string _logFileFolder;
        private Guid _scanId;
        private bool _disposed;

        /// <summary>
        /// Opens a pipe, starts a worker on it and loads the graphics engine in it.
        /// </summary>
        /// <param name="startWorker">Starts the worker program with the pipe's name as its argument.</param>
        /// <param name="init">The engine's paths and settings; it is sent under a new id.</param>
        /// <param name="additionalJobParameter">The scanner job parameters the scanner is updated with after its init; null for none.</param>
        /// <param name="logFileFolder">Where the engine's scan logs are kept; null or empty deletes them.</param>
        /// <exception cref="LantavoGffCallFailedException">If the worker did not connect or did not load the engine</exception>
        public LantavoScanCore(Func<string, Process> startWorker, LantavoIpcCommandInit init, string additionalJobParameter, string logFileFolder)
        {
            if (startWorker == null)
            {
                throw new ArgumentNullException("startWorker");
            }

            if (init == null)
            {
                throw new ArgumentNullException("init");
            }

            _additionalJobParameter = additionalJobParameter;
            _logFileFolder = logFileFolder;
            string pipeId = "lantavo-scan-" + Guid.NewGuid().ToString("N");
            _pipe = new NamedPipeServerStream(pipeId, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            _worker = startWorker(pipeId);
            if (!_pipe.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(ReplyTimeout))
            {
                Dispose();
                throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("The graphics engine worker did not connect to the pipe {0}", pipeId));
            }

            new Thread(ReadReplies) { IsBackground = true, Name = "LantavoScanCore " + pipeId }.Start();
            init.Info = Guid.NewGuid();
            var initReply = Send(init) as LantavoIpcReplyCommandFinished;
            if (initReply == null || !initReply.Success)
            {
                Dispose();
                throw new LantavoGffCallFailedException("The graphics engine worker did not load the engine");
            }
        }

        /// <summary>
        /// Normalizes the scanner's light through the worker.
        /// </summary>
        public override bool LightNormalization()
        {
            return RunScannerCommand(LantavoScannerCommand.LightNormalization, null);
        }

        /// <summary>
        /// The worker has no width detection command and the engine's scanner setups no width
        /// parameter, so the cut mode is not taken.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool SetWidthDetection(LantavoCutMode cutMode)
        {
            LantavoTracer.TraceWarning("Width detection {0} is not supported by the graphics engine worker", cutMode);
            return false;
        }

        /// <summary>
        /// Sends the scan command; the rows and the end arrive on the reply thread.
        /// </summary>
        protected override void StartScan(LantavoScanRequest scanRequest)
        {
            var command = new LantavoIpcCommandScan
            {
                Info = Guid.NewGuid(),
                ScannerInfo = CurrentInstalledScanner,
                OutputFileName = CurrentFullPath,
                IsMainScan = !scanRequest.IsPreviewScan,
                IsFollowUpScan = IsFollowUpScan,
            };
            _scanId = command.Info;
            try
            {
                Write(command);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                FinishScan(false, null, ex);
            }
        }

        /// <summary>
        /// Resets the scanner through the worker.
        /// </summary>
        protected override bool DoResetScanner()
        {
            return RunScannerCommand(LantavoScannerCommand.Reset, null);
        }

        /// <summary>
        /// Stops the scanner through the worker.
        /// </summary>
        protected override bool DoStopScanner()
        {
            return RunScannerCommand(LantavoScannerCommand.Stop, null);
        }

        /// <summary>
        /// Sets the active scanner up in the worker, updates it with the additional job parameters and
        /// reads its status.
        /// </summary>
        /// <returns>False without a scanner or when the worker failed.</returns>
        protected override bool DoInitScanner()
        {
            if (CurrentInstalledScanner == null)
            {
                return false;
            }

            bool success = RunScannerCommand(LantavoScannerCommand.Init, null);
            if (success && !string.IsNullOrEmpty(_additionalJobParameter))
            {
                success = RunScannerCommand(LantavoScannerCommand.Update, _additionalJobParameter);
            }

            var status = Send(CreateScannerCommand(LantavoScannerCommand.Status, null)) as LantavoIpcReplyScannerStatus;
            if (status != null)
            {
                ScannerState = status.Status;
            }

            return success;
        }

        /// <summary>
        /// Closes the pipe, which ends the worker (it stops the scanner itself), and the preview stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                lock (_writeLock)
                {
                    _pipe.Dispose();
                }

                if (_worker != null)
                {
                    if (!_worker.WaitForExit(15000))
                    {
                        _worker.Kill();
                    }

                    _worker.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private LantavoIpcCommandScanner CreateScannerCommand(LantavoScannerCommand scannerCommand, string additionalJobParameter)
        {
            return new LantavoIpcCommandScanner { Info = Guid.NewGuid(), ScannerCommand = scannerCommand, ScannerInfo = CurrentInstalledScanner, AdditionalJobParameter = additionalJobParameter };
        }

        private bool RunScannerCommand(LantavoScannerCommand scannerCommand, string additionalJobParameter)
        {
            var reply = Send(CreateScannerCommand(scannerCommand, additionalJobParameter)) as LantavoIpcReplyCommandFinished;
            return reply != null && reply.Success;
        }

        /// <summary>
        /// Sends a command and waits for its one reply.
        /// </summary>
        /// <returns>The reply; null when the pipe failed or no reply came in time.</returns>
        private LantavoIpcCommandBase Send(LantavoIpcCommandBase command)
        {
            var waiting = new TaskCompletionSource<LantavoIpcCommandBase>();
            _waitingCommands[command.Info] = waiting;
            try
            {
                Write(command);
                if (waiting.Task.Wait(ReplyTimeout))
                {
                    return waiting.Task.Result;
                }

                LantavoTracer.TraceError("No reply from the graphics engine worker to {0}", command.GetType().Name);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            finally
            {
                _waitingCommands.TryRemove(command.Info, out waiting);
            }

            return null;
        }

        private void Write(LantavoIpcCommandBase command)
        {
            lock (_writeLock)
            {
                LantavoIpcSerializer.Write(_pipe, command);
            }
        }

        private void ReadReplies()
        {
            Exception error = null;
            try
            {
                LantavoIpcCommandBase reply;
                while ((reply = LantavoIpcSerializer.Read(_pipe)) != null)
                {
                    if (reply.Info == _scanId)
                    {
                        OnScanReply(reply);
                    }
                    else if (_waitingCommands.TryGetValue(reply.Info, out var waiting))
                    {
                        waiting.TrySetResult(reply);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // The worker is gone: nothing waits any longer and a running scan fails.
            foreach (var waiting in _waitingCommands.Values)
            {
                waiting.TrySetResult(null);
            }

            FinishScan(false, null, error ?? new IOException("The graphics engine worker closed the pipe"));
        }

        private void OnScanReply(LantavoIpcCommandBase reply)
        {
            var dataInit = reply as LantavoIpcReplyGraphicsDataInit;
            if (dataInit != null)
            {
                DoProcessInit(dataInit.DataFormat);
                return;
            }

            var data = reply as LantavoIpcReplyGraphicsData;
            if (data != null)
            {
                DoProcessData(data.Data, data.EndOfData);
                return;
            }

            var finished = reply as LantavoIpcReplyCommandFinished;
            if (finished != null)
            {
                FinishScan(finished.Success, finished.LogFile, finished.Success ? null : new LantavoGffCallFailedException("The graphics engine failed to scan"));
            }
        }

        /// <summary>
        /// Ends the scan that is requested or running; a later scan after a successful one follows it up.
        /// </summary>
        private void FinishScan(bool success, string logFile, Exception error)
        {
            _scanId = Guid.Empty;
            if (State != LantavoScanState.ScanRequested && State != LantavoScanState.ScanRunning)
            {
                return;
            }

            ScanResult.ScanSuccessful = success;
            StateException = error;
            IsFollowUpScan = success;
            DoScanFinished(success);
            SaveGffLogFile(logFile, _logFileFolder);
        }
    }
}
