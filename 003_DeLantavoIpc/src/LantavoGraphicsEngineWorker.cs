/*
 * Runs inside a worker process and executes graphics engine commands that arrive over an IPC pipe,
 * sending every result back over the same pipe. The constructor wires the pipe client's events and
 * starts listening. Each received command is dispatched by its type onto its own thread pool task,
 * where a Start method builds an engine parameter object, registers it as a remotable object whose
 * lease this worker sponsors, calls the engine core, and replies with the command's request id. An
 * init command must arrive first, because it creates the engine core that every other command
 * calls. Pipe read/write errors and connection failures end the application.
 */
namespace De.Lantavo.Ipc {
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using System;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Lifetime;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed partial class LantavoGraphicsEngineWorker : MarshalByRefObject, ISponsor, IDisposable {
        /// <summary>
        /// The pipe client that carries both incoming commands and all outgoing replies, including
        /// those sent from engine callbacks; it is created once in the constructor from the given
        /// pipe id.
        /// </summary>
        private readonly LantavoIpcClient _client;

        /// <summary>
        /// Stays null until an init command creates it, and is never replaced afterwards; commands
        /// that arrive before init call into this null reference.
        /// </summary>
        private ILantavoGraphicsEngineCore _gffCore;

        /// <summary>
        /// Tags outgoing replies with the id of the command running on this task. Every command
        /// except init and interrupt sets its own, so parallel commands never tag each other's replies.
        /// </summary>
        private Guid _currentRequestId { get => this._requestId.Value; set => this._requestId.Value = this._lastStartedRequestId = value; }

        /// <summary>
        /// An AsyncLocal value flows with the execution context, so each Task.Run in the dispatcher
        /// works on its own copy. For example, if command A sets A on task 1 and command B sets B
        /// on task 2, callbacks raised on task 1 still read A.
        /// </summary>
        private readonly AsyncLocal<Guid> _requestId = new AsyncLocal<Guid>();

        /// <summary>
        /// The id of the command that started last; an interrupt acts on it.
        /// </summary>
        private Guid _lastStartedRequestId;

        /// <summary>
        /// A single slot shared by all running commands: when commands overlap, the later
        /// registration replaces the earlier one, and whichever command finishes first clears it to
        /// null. Renewal compares leases against this slot, and the Start methods check it only to
        /// log a warning.
        /// </summary>
        private LantavoGffCommandParameter _currentCommandParameter;

        /// <summary>
        /// Cached scanner status, replaced whenever the engine raises its status event and returned
        /// as is by the Status scanner command. Until the first event arrives, Status returns this
        /// default-constructed instance.
        /// </summary>
        private LantavoScannerStatus _currentScannerStatus = new LantavoScannerStatus();

        /// <summary>
        /// Read only by the dispatcher before it queues a command.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Subscribes all three handlers before the listening thread starts, so no data or error
        /// raised by the client goes unhandled.
        /// </summary>
        public LantavoGraphicsEngineWorker(string pipeId) {
            this._client = new LantavoIpcClient(pipeId);
            this._client.DataReceived += this.Client_DataReceived;
            this._client.PipeReadWriteError += this.Client_PipeReadWriteError;
            this._client.ConnectionFailed += this.Client_ConnectionFailed;

            this._client.StartListeningThread();
        }

        #region Event Handlers

        /// <summary>
        /// Handles data received over the IPC channel.
        /// </summary>
        private void Client_DataReceived(object Sender, LantavoDataReceivedEventArgs e) {
            // Each command runs on its own thread pool task and the pipe is not blocked. Several
            // commands can therefore run at once; each keeps its own _currentRequestId, and all of
            // them share _currentCommandParameter. The disposed check happens only at dispatch, so
            // tasks already queued still run after disposal.
            if (!this._disposed)
                Task.Run(() => {
                    // Any exception thrown inside the task is traced here; otherwise it would stay
                    // in the unobserved task and never be logged.
                    try {
                        // Commands are matched by type in this order, and the first match returns.
                        // A command of any other type falls through silently, and no reply is sent
                        // for it.
                        var commandInit = e.Command as LantavoIpcCommandInit;
                        if (commandInit != null) {
                            this.CreateGraphicsEngine(commandInit);
                            return;
                        }

                        // Because each command runs on its own task, an interrupt is handled even
                        // while a long engine call occupies another task.
                        var commandGffInterrupt = e.Command as LantavoIpcCommandInterruptGff;
                        if (commandGffInterrupt != null) {
                            this.InterruptGffCall(commandGffInterrupt);
                            return;
                        }

                        var commandSizeDetect = e.Command as LantavoIpcCommandSizeDetect;
                        if (commandSizeDetect != null) {
                            this.StartFileSizeDetection(commandSizeDetect);
                            return;
                        }

                        // This branch and the next both call StartPreviewCreation; the overload is
                        // chosen by the static type of the cast variable.
                        var commandPreview = e.Command as LantavoIpcCommandPreview;
                        if (commandPreview != null) {
                            this.StartPreviewCreation(commandPreview);
                            return;
                        }

                        var commandPreviewTile = e.Command as LantavoIpcCommandPreviewTile;
                        if (commandPreviewTile != null) {
                            this.StartPreviewCreation(commandPreviewTile);
                            return;
                        }

                        var commandHistogram = e.Command as LantavoIpcCommandHistogram;
                        if (commandHistogram != null) {
                            this.StartHistogramCalculation(commandHistogram);
                            return;
                        }

                        var commandScan = e.Command as LantavoIpcCommandScanProcessing;
                        if (commandScan != null) {
                            this.StartScanProcessing(commandScan);
                            return;
                        }

                        var commandDither = e.Command as LantavoIpcCommandDither;
                        if (commandDither != null) {
                            this.StartDithering(commandDither);
                            return;
                        }

                        var commandMultipage = e.Command as LantavoIpcCommandGffCallMultipagePs;
                        if (commandMultipage != null) {
                            this.StartGffCallMultipagePs(commandMultipage);
                            return;
                        }

                        var commandGffCallSeparatorSheet = e.Command as LantavoIpcCommandSeparatorSheet;
                        if (commandGffCallSeparatorSheet != null) {
                            this.StartGffCallSeparatorSheet(commandGffCallSeparatorSheet);
                            return;
                        }

                        var commandGffCallPrint = e.Command as LantavoIpcCommandGffCallPrint;
                        if (commandGffCallPrint != null) {
                            this.StartGffCallPrint(commandGffCallPrint);
                            return;
                        }

                        var commandScanner = e.Command as LantavoIpcCommandScanner;
                        if (commandScanner != null) {
                            this.StartGffCallScannerCommand(commandScanner);
                            return;
                        }

                        var commandGffCallScan = e.Command as LantavoIpcCommandScan;
                        if (commandGffCallScan != null) {
                            this.StartGffCallScan(commandGffCallScan);
                            return;
                        }
                    } catch (Exception ex) {
                        // Only traced: if a Start method throws past its own handlers, whether a
                        // reply was sent depends on that method's finally block.
                        LantavoTracer.TraceException(ex);
                    }
                });
        }

        /// <summary>
        /// Handles a read/write error that occurred on the IPC channel.
        /// </summary>
        private void Client_PipeReadWriteError(object sender, LantavoIpcErrorEventArgs e) {
            // A missing Error is treated as the expected case of a restart or shutdown and logged
            // as a warning rather than an exception.
            try {
                if (e.Error != null) {
                    LantavoTracer.TraceException(e.Error, "PipeReadWriteError occurred.");
                } else {
                    LantavoTracer.TraceWarning("A PipeReadWriteError occurred. This is expected behavior in case the system is restarting or shutting down.");
                }
                // With the pipe broken, no further commands can arrive, so the worker application
                // is shut down.
                System.Windows.Forms.Application.Exit();
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles a connection failure on the IPC channel.
        /// </summary>
        private void Client_ConnectionFailed(object sender, LantavoIpcErrorEventArgs e) {
            try {
                // Unlike the read/write handler, this one passes e.Error to the tracer without
                // checking it for null.
                LantavoTracer.TraceException(e.Error, "ConnectionFailed occurred.");
                System.Windows.Forms.Application.Exit();
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion Event Handlers

        #region Callback Handlers

        /// <summary>
        /// Callback function for gff-engine progress events.
        /// </summary>
        private void ProgressCallback(object sender, LantavoExecutingCommandProgressEventArgs e) {
            // Several engine operations receive this same delegate, so all of them report progress
            // through one reply type.
            try {
                // Progress is tagged with the request id of the command whose engine call raised it.
                this._client.SendCommand(new LantavoIpcReplyProgress(e.Progress, this._currentRequestId));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Called while separating a print job into multiple ps files. This will trigger the
        /// spooling process for every completed ps file.
        /// </summary>
        private void MultipagePsCallback(object sender, LantavoMultipagePsEventArgs e) {
            try {
                // One reply is sent for each completed page file, carrying its path and page
                // index, while the multipage call is still running.
                this._client.SendCommand(new LantavoIpcReplyMultipagePs(e.PageFilePath, e.PageIndex, this._currentRequestId));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles data generated by the graphics engine operations
        /// </summary>
        private void DataReceivedCallback(object sender, LantavoGraphicDataReceivedEventArgs e) {
            try {
                // Called once per chunk; the EndOfData flag in the reply tells the receiver when
                // the stream of chunks is complete.
                this._client.SendCommand(new LantavoIpcReplyGraphicsData(e.Data, e.EndOfData, this._currentRequestId));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles data initialization generated by the graphics engine
        /// </summary>
        private void DataInitCallback(object sender, LantavoGraphicDataInitEventArgs e) {
            try {
                // Sends the data format ahead of the chunks sent by DataReceivedCallback, so the
                // receiver can interpret them.
                this._client.SendCommand(new LantavoIpcReplyGraphicsDataInit(e.DataFormat, this._currentRequestId));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Sends the size detect calculation result back to the factory process.
        /// </summary>
        private void SizeDetectInit(object sender, LantavoFileDetailDetectEventArgs e) {
            try {
                // The false flag marks this as the preliminary file detail, sent without a log
                // file; SizeDetectFinished sends the final one with true and the engine's log
                // file.
                this._client.SendCommand(new LantavoIpcReplySizeDetect(e.FileDetail, false, this._currentRequestId, string.Empty));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Sends the size detect calculation result back to the factory process.
        /// </summary>
        private void SizeDetectFinished(object sender, LantavoFileDetailDetectEventArgs e) {
            try {
                this._client.SendCommand(new LantavoIpcReplySizeDetect(e.FileDetail, true, this._currentRequestId, e.LogFile));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Sends the page size detect calculation result back to the factory process.
        /// </summary>
        private void PageDetectFinished(object sender, LantavoPageDetailDetectEventArgs e) {
            try {
                // The index lets the receiver place each page detail within the file's page list,
                // since page results arrive one reply at a time.
                this._client.SendCommand(new LantavoIpcReplyPageDetail(e.PageDetail, e.IndexWithinPageDetails, this._currentRequestId));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Sends the cost tracking data back to the factory process.
        /// </summary>
        private void CostTrackingDataAvailable(object sender, LantavoCostTrackingEventArgs e) {
            try {
                // The print object id is sent along with the data, so the receiver can assign the
                // costs to the print object they belong to.
                this._client.SendCommand(new LantavoIpcReplyCostTrackingData(e.CostTrackingData, e.PrintObjectId, _currentRequestId));
            } catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion Callback Handlers

        #region Private Methods

        /// <summary>
        /// Prepares a gff call
        /// </summary>
        private void DoStartGffCommand(LantavoIpcCommandBase command) {
            // The engine raises the callbacks on the command's own task, so progress, data and page
            // replies are tagged with this command's id. Init and interrupt do not change it.
            this._currentRequestId = command.Info;
        }

        /// <summary>
        /// Creates the graphics engine manager.
        /// </summary>
        private void CreateGraphicsEngine(LantavoIpcCommandInit commandInit) {
            // These static settings are overwritten on every init, even when the core already
            // exists and is kept.
            try {
                LantavoPsSetting.TextAlphaBits = commandInit.TextAlphaBits;
                LantavoPsSetting.GraphicsAlphaBits = commandInit.GraphicsAlphaBits;
                LantavoPsSetting.AlignToPixels = commandInit.AlignToPixels;
                LantavoPsSetting.MinimumLineWidthMode = commandInit.MinimumLineWidthMode;
                LantavoPsSetting.SuppressDelayBind = commandInit.SuppressDelayBind;
                LantavoGraphicsEngineParameterConverter.MaximumTextRenderSize = commandInit.MaximumTextRenderSize;
                LantavoGraphicsEngineParameterConverter.UseCheckGamutExtended = commandInit.UseCheckGamut2;

                // The factory is built on every init, but it is used only when no core exists yet.
                var gffFactory = new LantavoGraphicsEngineFactory(
                    commandInit.GraphicsEnginePath,
                    commandInit.GraphicsEngineDataPath,
                    commandInit.GraphicsEngineDebugPath,
                    commandInit.VerboseMode
                    );
                // The scanner status handler is attached only when the core is created, so a
                // repeated init does not subscribe it a second time.
                if (this._gffCore == null) {
                    this._gffCore = gffFactory.CreateGraphicsEngineCoreInstance();
                    this._gffCore.ScannerStatusReceived += this.GffCore_ScannerStatusReceived;
                } else {
                    LantavoTracer.TraceWarning("GFFcore already created");
                }
                // Init never sets _currentRequestId, so the reply takes its id directly from the
                // command.
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(true, string.Empty, commandInit.Info));
            } catch (Exception ex) {
                LantavoTracer.TraceError("GFF initialization failed:");
                LantavoTracer.TraceException(ex);
                // Any exception, including one from the static settings or the factory, becomes an
                // error reply tagged with the init command's id.
                this._client.SendCommand(new LantavoIpcReplyError(ex, commandInit.Info));
            }
        }

        /// <summary>
        /// Starts a size detection using the graphics engine.
        /// </summary>
        private void StartFileSizeDetection(LantavoIpcCommandSizeDetect commandSizeDetect) {
            // Only logs the overlap; the detection still runs and replaces the shared parameter
            // slot.
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try {
                // The request id is set first, so every callback the engine raises later carries
                // this command's id.
                this.DoStartGffCommand(commandSizeDetect);

                // The priority is cast from -1 rather than taken from a named member, as in print,
                // separator sheet, scan and multipage; preview, histogram, scan processing and
                // dither use Low.
                var param = new LantavoGffCommandParameterSizeDetect(
                    (LantavoGffCommandPriority)(-1),
                    commandSizeDetect.InputFile,
                    commandSizeDetect.DoExtendedDetection,
                    commandSizeDetect.DoDetectColor,
                    null,
                    null,
                    null,
                    null);
                // Registration comes before the engine call, so the parameter's lease is sponsored
                // for the whole call.
                this.RegisterCurrentCommandParameter(param);

                // No finished reply follows this call; results reach the controlling process only
                // through the three callbacks passed here.
                this._gffCore.GetFileDetail(
                    param,
                    this.SizeDetectInit,
                    this.SizeDetectFinished,
                    this.PageDetectFinished);
            } catch (Exception ex) {
                // Unlike the other Start methods, this one catches every exception type. Its error
                // reply uses the command's Info, which equals _currentRequestId after
                // DoStartGffCommand.
                LantavoTracer.TraceInfo("GFF size detect failed");
                this._client.SendCommand(new LantavoIpcReplyError(ex, commandSizeDetect.Info));
            } finally {
                // Clearing the slot makes the next Renewal call for this parameter's lease return
                // zero, so the lease is not renewed any more.
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Interrupts only when the id matches the command that started last, and sends no reply
        /// either way. For example, if A and then B start, an interrupt for A is ignored while one
        /// for B stops the engine's current action.
        /// </summary>
        private void InterruptGffCall(LantavoIpcCommandInterruptGff commandGffInterrupt) {
            if (commandGffInterrupt.Info == this._lastStartedRequestId) {
                this._gffCore.InterruptCurrentAction();
            }
        }

        /// <summary>
        /// Starts a print request using the graphics engine.
        /// </summary>
        private void StartGffCallPrint(LantavoIpcCommandGffCallPrint commandGffCallPrint) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            // The reply sent in finally reports false unless the engine call returned normally.
            bool printSuccess = false;
            LantavoGffCommandParameterPrint param = null;
            LantavoPrinterReturnInfo printReturnInfo = null;
            try {
                this.DoStartGffCommand(commandGffCallPrint);

                param = new LantavoGffCommandParameterPrint(
                    (LantavoGffCommandPriority)(-1),
                    commandGffCallPrint.Printer,
                    commandGffCallPrint.PrintTask,
                    commandGffCallPrint.AddDebugBorderline,
                    commandGffCallPrint.PrintModeSetup,
                    null,
                    null,
                    null);
                this.RegisterCurrentCommandParameter(param);

                // On success, the returned info is sent in the finished reply; cost data and
                // progress are delivered separately through the callbacks while the call runs.
                printReturnInfo = this._gffCore.RunGraphicsEnginePrint(
                    param, this.CostTrackingDataAvailable, ProgressCallback);
                printSuccess = true;
            } catch (LantavoGffCallFailedException) {
                printSuccess = false;
            } finally {
                LantavoTracer.TraceInfo("GFF print ended with state {0}", printSuccess);
                // A reply is always sent: printReturnInfo is null on failure, and the log file is
                // null if the parameter could not be built.
                this._client.SendCommand(new LantavoIpcReplyPrintFinished(printReturnInfo, printSuccess, param?.LogFile, this._currentRequestId));
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts a  separator sheet using the graphics engine.
        /// </summary>
        private void StartGffCallSeparatorSheet(LantavoIpcCommandSeparatorSheet commandGffCallSeparatorSheet) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            // Follows the same pattern as print: the finished reply is always sent from finally,
            // carrying this flag.
            var printSuccess = false;
            LantavoGffCommandParameterSeparatorSheet param = null;
            try {
                this.DoStartGffCommand(commandGffCallSeparatorSheet);

                param = new LantavoGffCommandParameterSeparatorSheet(
                    (LantavoGffCommandPriority)(-1),
                    commandGffCallSeparatorSheet.Printer,
                    commandGffCallSeparatorSheet.PrintTask,
                    commandGffCallSeparatorSheet.Text,
                    commandGffCallSeparatorSheet.Height,
                    commandGffCallSeparatorSheet.PrintModeSetup,
                    null,
                    null);
                this.RegisterCurrentCommandParameter(param);
                // Only progress is reported while the separator sheet runs; there is no data or
                // cost callback.
                this._gffCore.RunGraphicsEngineSeparatorSheet(
                    param, ProgressCallback);
                printSuccess = true;
            } catch (LantavoGffCallFailedException) {
                printSuccess = false;
            } finally {
                LantavoTracer.TraceInfo("GFF separator sheet ended with state {0}", printSuccess);
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(printSuccess, param?.LogFile, this._currentRequestId));
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts a scan using the graphics engine.
        /// </summary>
        private void StartGffCallScan(LantavoIpcCommandScan commandGffCallScan) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            var scanSuccess = false;
            LantavoGffCommandParameterScan param = null;
            try {
                this.DoStartGffCommand(commandGffCallScan);

                // The two flags, IsMainScan and IsFollowUpScan, come straight from the command,
                // alongside the scanner info and the output file name.
                param = new LantavoGffCommandParameterScan(
                    (LantavoGffCommandPriority)(-1),
                    commandGffCallScan.ScanParameter,
                    commandGffCallScan.ScannerInfo,
                    commandGffCallScan.OutputFileName,
                    null,
                    null,
                    null,
                    null,
                    commandGffCallScan.IsMainScan,
                    commandGffCallScan.IsFollowUpScan);
                this.RegisterCurrentCommandParameter(param);
                // Besides progress, the scan streams its image through DataInitCallback, which
                // sends the format, and DataReceivedCallback, which sends the chunks.
                this._gffCore.RunGraphicsEngineScan(
                    param, this.ProgressCallback, this.DataReceivedCallback, this.DataInitCallback);
                scanSuccess = true;
            } catch (LantavoGffCallFailedException) {
                scanSuccess = false;
            } finally {
                LantavoTracer.TraceInfo("GFF scan ended with state {0}", scanSuccess);
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(scanSuccess, param?.LogFile, this._currentRequestId));
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts a scanner related operation using the graphics engine.
        /// </summary>
        private void StartGffCallScannerCommand(LantavoIpcCommandScanner commandScanner) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            // Starts as true, because the scanner commands have no result of their own; it turns
            // false only on an unknown command or an engine failure.
            var success = true;
            LantavoIpcCommandBase reply = null;
            try {
                this.DoStartGffCommand(commandScanner);

                // Five of the cases call the engine and reply with a plain finished message;
                // Status makes no engine call.
                switch (commandScanner.ScannerCommand) {
                    case LantavoScannerCommand.Init:
                        this._gffCore.RunInitScanner(commandScanner.ScannerInfo);
                        reply = new LantavoIpcReplyCommandFinished(true, string.Empty, this._currentRequestId);
                        break;
                    case LantavoScannerCommand.Update:
                        this._gffCore.RunUpdateScanner(commandScanner.ScannerInfo, commandScanner.AdditionalJobParameter);
                        reply = new LantavoIpcReplyCommandFinished(true, string.Empty, this._currentRequestId);
                        break;
                    case LantavoScannerCommand.Stop:
                        this._gffCore.RunStopScanner();
                        reply = new LantavoIpcReplyCommandFinished(true, string.Empty, this._currentRequestId);
                        break;
                    case LantavoScannerCommand.Reset:
                        this._gffCore.RunResetScanner();
                        reply = new LantavoIpcReplyCommandFinished(true, string.Empty, this._currentRequestId);
                        break;
                    case LantavoScannerCommand.LightNormalization:
                        this._gffCore.RunLightNormalization();
                        reply = new LantavoIpcReplyCommandFinished(true, string.Empty, this._currentRequestId);
                        break;
                    case LantavoScannerCommand.Status:
                        // Status replies with the status last pushed by the engine's event, so it
                        // can be answered without the engine being reached.
                        reply = new LantavoIpcReplyScannerStatus(this._currentScannerStatus, this._currentRequestId);
                        break;
                    default:
                        success = false;
                        // An unknown scanner command value still gets a failure reply, so the
                        // caller waiting on this request id is not left without an answer.
                        reply = new LantavoIpcReplyCommandFinished(false, string.Empty, this._currentRequestId);
                        LantavoTracer.TraceError("Undefined scanner command {0}", commandScanner.ScannerCommand);
                        break;
                }
            } catch (LantavoGffCallFailedException) {
                success = false;
                reply = new LantavoIpcReplyCommandFinished(false, string.Empty, this._currentRequestId);
            } finally {
                LantavoTracer.TraceInfo("GFF scanner command ended with state {0}", success);
                // If an exception other than LantavoGffCallFailedException leaves the switch,
                // reply is still null here. The controlling process then still receives a failure
                // reply before the exception reaches the dispatcher.
                this._client.SendCommand(reply ?? new LantavoIpcReplyCommandFinished(false, string.Empty, this._currentRequestId));
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts a print split using the graphics engine.
        /// </summary>
        private void StartGffCallMultipagePs(LantavoIpcCommandGffCallMultipagePs commandGffCall) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }
            var spoolSuccess = false;
            LantavoGffCommandParameterMultipagePsSeparation param = null;
            try {
                this.DoStartGffCommand(commandGffCall);

                // The parameter takes the print object, ICC setting and file format setting from
                // the command; the other slot is passed as null.
                param = new LantavoGffCommandParameterMultipagePsSeparation(
                    (LantavoGffCommandPriority)(-1),
                    commandGffCall.PrintObject,
                    commandGffCall.IccSetting,
                    null,
                    commandGffCall.FileFormatSetting);

                this.RegisterCurrentCommandParameter(param);
                // The print object and ICC setting are passed both on their own and inside the
                // parameter. Page files are reported through MultipagePsCallback as each one is
                // completed.
                this._gffCore.RunGraphicsEngineCallMultipagePs(
                    param.PrintObject,
                    param.IccSetting,
                    param,
                    this.ProgressCallback,
                    this.MultipagePsCallback);
                spoolSuccess = true;
            } catch (LantavoGffCallFailedException) {
                spoolSuccess = false;
            } finally {
                LantavoTracer.TraceInfo("GFF call ended with state {0}", spoolSuccess);
                // Always sent, even after an exception other than LantavoGffCallFailedException,
                // which then continues on to the dispatcher.
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(spoolSuccess, param?.LogFile, this._currentRequestId));
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts a histogram calculation using the graphics engine.
        /// </summary>
        private void StartHistogramCalculation(LantavoIpcCommandHistogram commandHistogram) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try {
                this.DoStartGffCommand(commandHistogram);

                // The histogram parameter carries the command's Info and a progress delegate of
                // its own, and the engine call also receives the progress callback separately.
                var param = new LantavoGffCommandParameterHistogram(
                    LantavoGffCommandPriority.Low,
                    commandHistogram.InputFile,
                    commandHistogram.FileType,
                    commandHistogram.ImageDataFormat,
                    commandHistogram.PageIndex,
                    commandHistogram.Rectangle,
                    commandHistogram.Info,
                    commandHistogram.Resolution,
                    commandHistogram.ColorSpace,
                    commandHistogram.IccContainer,
                    this.ProgressCallback);
                this.RegisterCurrentCommandParameter(param);
                var histogram = this._gffCore.CreateHistogram(
                    param, this.ProgressCallback);
                // The success reply is sent from inside the try. Only
                // LantavoGffCallFailedException becomes an error reply; other exceptions
                // propagate to the dispatcher without any reply.
                this._client.SendCommand(new LantavoIpcReplyHistogramFinished(histogram, true, param.LogFile, this._currentRequestId));
            } catch (LantavoGffCallFailedException gffException) {
                LantavoTracer.TraceInfo("GFF histogram creation failed");
                // The error reply carries the engine's exception and replaces the finished reply
                // for this request.
                this._client.SendCommand(new LantavoIpcReplyError(gffException, this._currentRequestId));
            } finally {
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Creates a preview using the graphics engine.
        /// </summary>
        private void StartPreviewCreation(LantavoIpcCommandPreviewTile commandPreview) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try {
                this.DoStartGffCommand(commandPreview);

                // The tile parameter also carries the output, stamp, color, ICC and quality
                // settings as well as the size ratio and scaling, all copied one-to-one from the
                // command.
                var param = new LantavoGffCommandParameterPreviewTiles(
                    LantavoGffCommandPriority.Low,
                    commandPreview.InputFile,
                    commandPreview.FileType,
                    commandPreview.ColorSpace,
                    commandPreview.ImageDataFormat,
                    commandPreview.PageIndex,
                    commandPreview.Rectangle,
                    commandPreview.Info,
                    commandPreview.PreviewWidth,
                    commandPreview.PreviewHeight,
                    commandPreview.Tiles,
                    commandPreview.Resolution,
                    ProgressCallback,
                    commandPreview.OutputResolution,
                    commandPreview.HpglSetting,
                    commandPreview.PsSetting,
                    commandPreview.FileFormatSetting,
                    commandPreview.StampSetting,
                    commandPreview.StampExtraOffset,
                    commandPreview.ColorMode,
                    commandPreview.ScanPassCache,
                    commandPreview.IccContainer,
                    commandPreview.ScanQualitySetting,
                    commandPreview.PrintQualitySetting,
                    commandPreview.OutputSizeToCurrentSizeRatio,
                    commandPreview.Scaling);
                this.RegisterCurrentCommandParameter(param);
                // Unlike the plain preview, no data callbacks are passed, so results arrive only
                // through the finished reply and the engine's own outputs.
                this._gffCore.CreatePreviewByFile(param, this.ProgressCallback);
                // The success reply is tagged with the command's own Info, the error reply with
                // _currentRequestId, which is the same id.
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(true, param.LogFile, commandPreview.Info));
            } catch (LantavoGffCallFailedException gffException) {
                LantavoTracer.TraceInfo("GFF preview creation failed");
                this._client.SendCommand(new LantavoIpcReplyError(gffException, this._currentRequestId));
            } finally {
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Creates a preview using the graphics engine.
        /// </summary>
        private void StartPreviewCreation(LantavoIpcCommandPreview commandPreview) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try {
                this.DoStartGffCommand(commandPreview);

                var param = new LantavoGffCommandParameterPreview(
                    LantavoGffCommandPriority.Low,
                    commandPreview.InputFile,
                    commandPreview.FileType,
                    commandPreview.ImageDataFormat,
                    commandPreview.PageIndex,
                    commandPreview.Rectangle,
                    commandPreview.Info,
                    commandPreview.PreviewWidth,
                    commandPreview.PreviewHeight,
                    commandPreview.OutputFile,
                    commandPreview.Resolution,
                    this.ProgressCallback);
                this.RegisterCurrentCommandParameter(param);
                // This overload streams the preview through the data callbacks, in chunks whose
                // size is governed by the command's DataWidth.
                this._gffCore.CreatePreviewByFile(param, this.ProgressCallback, commandPreview.DataWidth, this.DataReceivedCallback, this.DataInitCallback);
                // The success reply is tagged with the command's Info, which is the same id that
                // _currentRequestId holds after DoStartGffCommand.
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(true, param.LogFile, commandPreview.Info));
            } catch (LantavoGffCallFailedException gffException) {
                LantavoTracer.TraceInfo("GFF preview creation failed");
                this._client.SendCommand(new LantavoIpcReplyError(gffException, this._currentRequestId));
            } finally {
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts the scan post-processing using the graphics engine.
        /// </summary>
        private void StartScanProcessing(LantavoIpcCommandScanProcessing commandScan) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try {
                this.DoStartGffCommand(commandScan);

                // The output file, extracted ICC profile name, stamp setting, demo stamp,
                // additional border and append flag are copied from the command; one slot is
                // passed as null.
                var param = new LantavoGffCommandParameterScanProcessing(
                    LantavoGffCommandPriority.Low,
                    commandScan.InputFile,
                    commandScan.JobFile,
                    commandScan.OutputFile,
                    commandScan.ExtractedIccProfileFileName,
                    commandScan.StampSetting,
                    commandScan.DoDemoStamp,
                    commandScan.AdditionalBorder,
                    commandScan.DoAppend,
                    null,
                    this.ProgressCallback);

                this.RegisterCurrentCommandParameter(param);
                // The post-processing call returns no result; success is reported only by the
                // reply that follows when it returns without throwing.
                this._gffCore.DoScanPostProcessing(param, this.ProgressCallback);
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(true, param.LogFile, commandScan.Info));
            } catch (LantavoGffCallFailedException gffException) {
                LantavoTracer.TraceInfo("GFF scan post-processing failed");
                this._client.SendCommand(new LantavoIpcReplyError(gffException, this._currentRequestId));
            } finally {
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Starts a dithering using the graphics engine.
        /// </summary>
        private void StartDithering(LantavoIpcCommandDither commandDither) {
            if (this._currentCommandParameter != null) {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try {
                this.DoStartGffCommand(commandDither);

                // Dithering works on the command's print object and writes to its output file,
                // using the ICC container and the file format setting.
                var param = new LantavoGffCommandParameterDither(
                    LantavoGffCommandPriority.Low,
                    commandDither.PrintObject,
                    commandDither.OutputFile,
                    commandDither.IccContainer,
                    null,
                    commandDither.FileFormatSetting,
                    this.ProgressCallback);

                this.RegisterCurrentCommandParameter(param);
                // If the engine throws LantavoGffCallFailedException, the success reply on the
                // next line is skipped and an error reply is sent instead.
                this._gffCore.DoDithering(param, this.ProgressCallback);
                this._client.SendCommand(new LantavoIpcReplyCommandFinished(true, param.LogFile, commandDither.Info));
            } catch (LantavoGffCallFailedException gffException) {
                LantavoTracer.TraceInfo("GFF dithering failed");
                this._client.SendCommand(new LantavoIpcReplyError(gffException, this._currentRequestId));
            } finally {
                this._currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Raised by the engine core and subscribed once when the core is created. It replaces the
        /// whole status reference, so Status replies return one complete status object.
        /// </summary>
        private void GffCore_ScannerStatusReceived(object sender, LantavoScannerStatusEventArgs e) {
            this._currentScannerStatus = e.Status;
        }
        #endregion Private Methods

        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so it stays reachable
        /// across process boundaries no matter how long it sits idle.
        /// </summary>
        public override object InitializeLifetimeService() {
            // This prevents the instance from being disposed
            return null;
        }

        /// <summary>
        /// Stops all currently running gff actions and disables the scanner
        /// </summary>
        public void Cleanup() {
            // A no-op when no core was ever created. The steps run in a fixed order: interrupt,
            // then stop the scanner.
            LantavoTracer.TraceInfo("Cleanup");
            if (this._gffCore != null) {
                // Each Sleep blocks the calling thread for one second, so Cleanup takes at least
                // two seconds. An exception from the interrupt skips the scanner stop, and it is
                // traced rather than rethrown.
                try {
                    this._gffCore.InterruptCurrentAction();
                    System.Threading.Thread.Sleep(1000);
                    this._gffCore.RunStopScanner();
                    System.Threading.Thread.Sleep(1000);
                    LantavoTracer.TraceInfo("Stop scanner if needed");
                } catch (Exception ex) {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Save the currently running parameter object and prevent it from being disposed until execution finishes.
        /// </summary>
        private void RegisterCurrentCommandParameter(LantavoGffCommandParameter commandParameter) {
            // The slot is set before the lease exists, so any Renewal call that follows the
            // sponsor registration finds this parameter as current.
            this._currentCommandParameter = commandParameter;
            // Marshal registers the parameter with the remoting infrastructure, which gives it a
            // lease that could expire while the engine is still using it.
            RemotingServices.Marshal(commandParameter); // make it a remotable object
            var lease = RemotingServices.GetLifetimeService(commandParameter) as ILease;
            // Registering this worker as sponsor makes the lease manager call Renewal before the
            // parameter's lease expires.
            lease.Register(this);
        }

        /// <summary>
        /// Callback for parameter object. Returns the time by which the lease is renewed while the object is still the current parameter.
        /// </summary>
        public TimeSpan Renewal(ILease lease) {
            // The lease is checked for null first, because it is dereferenced below.
            if (lease == null) {
                throw new ArgumentNullException(nameof(lease));
            }

            // The lease is renewed only if it belongs to the parameter that is currently
            // registered, and it is extended by the lease's own RenewOnCallTime.
            if (this._currentCommandParameter != null
                && lease == ((MarshalByRefObject)this._currentCommandParameter).GetLifetimeService()) {
                return lease.RenewOnCallTime;
            }

            // Zero declines renewal, so the lease of a parameter that is no longer current runs
            // out. For example, once a command's finally block clears the slot, that parameter's
            // next Renewal call lands here.
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Follows the standard dispose pattern: the shared Dispose(bool) does the work, and
        /// finalization is suppressed afterwards.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
