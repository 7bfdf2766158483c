// Stand-in for the print service client, which is not in the first commit: it logs on to the server as a print
// service, reports one printer with a folder connection and prints the print sets it is sent into that folder
// through a graphics engine worker.
namespace Lantavo.Stubs.PrintService
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Ipc;
    using De.Lantavo.Mailbox;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;

    /// <summary>
    /// The print service: its session with the server over net.tcp, the callbacks the server sends it and the printing
    /// of the print sets it accepts, one after the other.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class PrintService : ILantavoServiceCallback, IDisposable
    {
        private const double LoadedRollWidth = 914.0;
        private static readonly TimeSpan DownloadTimeout = TimeSpan.FromMinutes(2);
        private readonly DuplexChannelFactory<ILantavoService> _factory;
        private readonly ILantavoService _channel;
        private readonly Guid _clientId = Guid.NewGuid();
        private readonly string _outputFolder;
        private readonly string _model;
        private readonly string _workFolder;
        private readonly BlockingCollection<LantavoPrintSet> _printSets = new BlockingCollection<LantavoPrintSet>();
        private readonly ConcurrentDictionary<Guid, Download> _downloads = new ConcurrentDictionary<Guid, Download>();
        private readonly ManualResetEventSlim _shutdown = new ManualResetEventSlim();
        private LantavoInstalledPrinter _printer;
        private GraphicsEngineWorker _worker;

        /// <summary>Opens the channel to the server.</summary>
        /// <param name="address">The server's address (<c>net.tcp://host:port/LantavoServer</c>).</param>
        /// <param name="outputFolder">The folder the printer's folder connection prints into.</param>
        /// <param name="model">The model the print service detects (a model of a printer definition of the server).</param>
        public PrintService(Uri address, string outputFolder, string model)
        {
            _outputFolder = Path.GetFullPath(outputFolder);
            _model = model;
            _workFolder = Path.Combine(Path.GetTempPath(), "lantavo-print-service-" + _clientId.ToString("N"));
            Directory.CreateDirectory(_outputFolder);
            Directory.CreateDirectory(_workFolder);
            _factory = new DuplexChannelFactory<ILantavoService>(new InstanceContext(this), LantavoServerHost.CreateBinding(false), new EndpointAddress(address));
            LantavoTaskOperationBehavior.Apply(_factory.Endpoint);
            _channel = _factory.CreateChannel();
        }

        /// <summary>Set when the server shuts down.</summary>
        public WaitHandle Shutdown => _shutdown.WaitHandle;

        /// <summary>
        /// Logs on as a print service and tells the server the model it detected; the server installs its host printer
        /// from that model's definition and assigns it (<see cref="OnServiceAddPrinter"/>). Then prints the print sets it
        /// accepts until it is disposed.
        /// </summary>
        public void Start()
        {
            _channel.ServiceLogOn(_clientId, LantavoClientTypes.PrintService);
            LantavoTracer.TraceInfo("The print service {0} logged on; detected printer '{1}'.", _clientId, _model);
            _channel.ServiceInformServerOnDetectedPrinter(_model);
            new Thread(PrintSets) { IsBackground = true, Name = "Print sets" }.Start();
        }

        /// <summary>Logs off and ends the worker.</summary>
        public void Dispose()
        {
            _printSets.CompleteAdding();
            try
            {
                _channel.ServiceLogOff();
                _factory.Close();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                _factory.Abort();
            }

            _worker?.Dispose();
        }

        /// <summary>The server assigned the printer: the stand-in puts it on its folder and reports its state.</summary>
        public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
        {
            _printer = e.Printer;
            Task.Run(() => ReportPrinter(e.Printer.Id)).WaitNot("ReportPrinter");
        }

        /// <summary>The server changed the printer.</summary>
        public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
        {
            _printer = e.Printer;
        }

        /// <summary>The printer is no longer served here.</summary>
        public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
        {
            _printer = null;
        }

        /// <summary>Accepts a print set for the printer it serves.</summary>
        public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e)
        {
            return _printer?.Id == e.PrinterId;
        }

        /// <summary>Takes a print set to print.</summary>
        public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
        {
            _printSets.Add(e.PrintSet);
            return true;
        }

        /// <summary>A file the server offers: the print file of a print object, asked for with its custom id.</summary>
        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            var needed = customId.HasValue && _downloads.TryGetValue(customId.Value, out var download) && _downloads.TryAdd(interactionId, download);
            Task.Run(() => _channel.ServiceProcessFileInteractionReply(interactionId, needed)).WaitNot("ServiceProcessFileInteractionReply");
        }

        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
        {
            if (_downloads.TryGetValue(interactionId, out var download))
            {
                download.Stream = File.Create(download.FilePath);
            }
        }

        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            if (_downloads.TryGetValue(interactionId, out var download))
            {
                download.Stream.Write(package, 0, package.Length);
            }
        }

        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
        {
            EndDownload(interactionId, true);
        }

        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
        {
            EndDownload(interactionId, false);
        }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            LantavoTracer.TraceInfo("The server shuts down ({0}).", reason);
            _shutdown.Set();
        }

        public DateTime ServiceCallbackRequestLastActivityDateTime()
        {
            return DateTime.Now;
        }

        public void ServiceInformChanges(LantavoChanges changes)
        {
        }

        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
        }

        public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
        {
        }

        public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
        {
        }

        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
        {
        }

        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool offlineWithPrint, bool detectColor)
        {
        }

        public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
        }

        public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
        }

        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
        {
        }

        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
        }

        public void ServiceCallbackReportTestEmailResult(Guid requestId, int smtpResult)
        {
        }

        public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool success)
        {
        }

        public void ServiceCallbackHandleMailboxResponseError(Guid requestId, Exception exception)
        {
        }

        public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, LantavoMailboxResponse response)
        {
        }

        public void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url)
        {
        }

        public void ServiceCallbackTriggerUpdate(Guid requestId)
        {
        }

        public void ServiceCallbackVerifyUpdate(Guid requestId, string updatePackageLocation)
        {
        }

        public void ServiceCallbackNotifyUpdatePackageStatus(Guid requestId, LantavoUpdatePackageStatus updatePackageStatus)
        {
        }

        public void ServiceCallbackTriggerShutdown()
        {
        }

        public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid? customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJobItem)
        {
        }

        public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
        {
        }

        public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState)
        {
        }

        /// <summary>
        /// Puts the printer's active folder connection on the output folder (through the installed printer, as a
        /// configuration does), reports the printer idle with a roll of its first media loaded and asks for jobs.
        /// </summary>
        private void ReportPrinter(long printerId)
        {
            try
            {
                var installed = _channel.ServiceGetInstalledPrinter();
                if (installed?.ActiveConnection is LantavoConnectionFolder folder && folder.FolderName != _outputFolder)
                {
                    folder.FolderName = _outputFolder;
                    _channel.ServiceUpdateInstalledPrinter(installed);
                }

                var media = _channel.ServiceGetMediaInfoSubsetsByTargetId(printerId).First();
                var state = new LantavoPrinterStateInfo();
                state.Feeders.Add(new LantavoFeeder
                {
                    Type = LantavoFeederType.Roll,
                    Installed = new LantavoFeederInstalled { Installed = true },
                    LoadedMedia = new LantavoLoadedMedia
                    {
                        MediaSize = new LantavoMediaSize { X = LoadedRollWidth, CutType = LantavoMediaCutType.Roll },
                        MediaIdBidi = new LantavoMediaIdBidi { MediaId = media.Identifier.MediaId.ToString() },
                    },
                });
                _channel.ServiceUpdatePrinterStateInfo(state, printerId);
                _channel.ServiceNotifyPrinterIdle(printerId);
                LantavoTracer.TraceInfo("The printer {0} prints into '{1}' with a {2} mm roll of '{3}'.", printerId, _outputFolder, LoadedRollWidth, media.DisplayName);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PrintSets()
        {
            foreach (var printSet in _printSets.GetConsumingEnumerable())
            {
                try
                {
                    foreach (var printTask in printSet.PrintTasks)
                    {
                        Print(printTask);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                finally
                {
                    Call(() => _channel.ServiceNotifyPrinterIdle(printSet.PrinterId));
                }
            }
        }

        /// <summary>
        /// Prints a print task: fetches each object's print file from the server, dithers it and prints the task into
        /// the printer's folder, reporting the objects' progress and their end.
        /// </summary>
        private void Print(LantavoPrintTask printTask)
        {
            var objects = printTask.PrintObjects;
            SetStatus(objects, LantavoProcessingStatuses.Printing, null);
            string error = null;
            try
            {
                _worker = _worker ?? new GraphicsEngineWorker(_workFolder);
                foreach (var printObject in objects)
                {
                    printObject.CoreDetail.LocalFileName = DownloadPrintFile(printObject);
                    printObject.CoreDetail.PgfFileName = Path.Combine(_workFolder, printObject.Id + ".pgf");
                    var dither = new LantavoIpcCommandDither { Info = Guid.NewGuid(), PrintObject = printObject, OutputFile = printObject.CoreDetail.PgfFileName, IccContainer = new LantavoIccContainer() };
                    error = Failure(_worker.Run(dither, null));
                    if (error != null)
                    {
                        break;
                    }
                }

                if (error == null)
                {
                    var print = new LantavoIpcCommandGffCallPrint { Info = Guid.NewGuid(), Printer = _printer, PrintTask = printTask, PrintModeSetup = string.Empty };
                    error = Failure(_worker.Run(print, progress => objects.ForEach(x => Call(() => _channel.ServiceUpdateJobObjectProgress(x.Id, progress)))));
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            if (error == null)
            {
                objects.ForEach(x => Call(() => _channel.ServiceUpdateJobObjectProgress(x.Id, 100.0)));
                SetStatus(objects, LantavoProcessingStatuses.Printed, DateTime.Now);
                LantavoTracer.TraceInfo("Printed the print task {0} into '{1}'.", printTask.Id, (_printer?.ActiveConnection as LantavoConnectionFolder)?.FolderName);
            }
            else
            {
                SetStatus(objects, LantavoProcessingStatuses.PrintingError, DateTime.Now);
                LantavoTracer.TraceError("The print task {0} failed: {1}", printTask.Id, error);
            }
        }

        /// <summary>The worker's error of a reply that ended a command, or null when it succeeded.</summary>
        private static string Failure(LantavoIpcCommandBase reply)
        {
            switch (reply)
            {
                case LantavoIpcReplyError replyError:
                    return replyError.Error?.Message ?? "The graphics engine failed.";
                case LantavoIpcReplyCommandFinished finished when !finished.Success:
                    return "The graphics engine failed; its log: " + finished.LogFile;
                case LantavoIpcReplyPrintFinished printFinished when !printFinished.Success:
                    return "The print failed; the engine's log: " + printFinished.LogFile;
                default:
                    return null;
            }
        }

        /// <summary>Asks the server for the object's print file (as a client asks for a pool file) and waits for it.</summary>
        private string DownloadPrintFile(LantavoPrintObject printObject)
        {
            var customId = Guid.NewGuid();
            var download = new Download(Path.Combine(_workFolder, printObject.PrintFileFingerprint + Path.GetExtension(printObject.OriginalFileName)));
            _downloads[customId] = download;
            try
            {
                var unavailable = _channel.ServiceRequestFileUpload(customId, LantavoInteractionCategory.Job, new[] { printObject.PrintFileFingerprint }, true, true);
                if (unavailable.Any())
                {
                    throw new FileNotFoundException("The server does not have the print file " + printObject.PrintFileFingerprint + ".");
                }

                if (!download.Done.Task.Wait(DownloadTimeout) || !download.Done.Task.Result)
                {
                    throw new IOException("The print file " + printObject.PrintFileFingerprint + " could not be fetched.");
                }

                return download.FilePath;
            }
            finally
            {
                foreach (var key in _downloads.Where(x => x.Value == download).Select(x => x.Key).ToList())
                {
                    _downloads.TryRemove(key, out _);
                }
            }
        }

        private void EndDownload(Guid interactionId, bool saved)
        {
            if (_downloads.TryGetValue(interactionId, out var download))
            {
                download.Stream?.Dispose();
                download.Done.TrySetResult(saved && download.Stream != null);
            }
        }

        private void SetStatus(IEnumerable<LantavoPrintObject> printObjects, LantavoProcessingStatuses status, DateTime? at)
        {
            var changes = printObjects.Select(x => Tuple.Create(x.Id, Tuple.Create(status, at))).ToList();
            Call(() => _channel.ServiceUpdateJobObjectStatus(changes));
        }

        private static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
