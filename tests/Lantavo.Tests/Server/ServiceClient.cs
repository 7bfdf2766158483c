/*
 * A test client for the server over net.tcp that connects through a duplex WCF channel and answers
 * server callbacks as an implementation of ILantavoServiceCallback. Every callback except
 * ServiceInformChanges is queued with its name and arguments, and Next lets a test wait for a
 * given callback by name. NewJobWithAFile uses Next to run a whole exchange: it constructs a job,
 * announces a raster file, uploads it and takes the finished job file. The two print-set callbacks
 * also return whatever the replaceable Answer delegate gives. The last-activity callback gives the
 * current time.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>A client of the server over net.tcp: its channel, and its callbacks recorded by name with their arguments.</summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class ServiceClient : ILantavoServiceCallback, IDisposable
    {
        /// <summary>
        /// The factory owns the channel. Dispose closes or aborts it, which also ends the callback
        /// side.
        /// </summary>
        private readonly DuplexChannelFactory<ILantavoService> _factory;

        public ServiceClient(Uri address)
        {
            // InstanceContext(this) routes the server's callbacks to this object. The binding
            // comes from the server host's own factory method, so both ends use the same binding
            // settings.
            _factory = new DuplexChannelFactory<ILantavoService>(new InstanceContext(this), LantavoServerHost.CreateBinding(false), new EndpointAddress(address));
            // This has to run before CreateChannel. The factory opens on its first channel, and
            // its endpoint behaviors are fixed from then on.
            LantavoTaskOperationBehavior.Apply(_factory.Endpoint);
            Channel = _factory.CreateChannel();
        }

        public ILantavoService Channel { get; }

        /// <summary>
        /// The default backing store is a queue, so callbacks come out in arrival order. With
        /// ConcurrencyMode.Multiple, callbacks may be added from several threads at once.
        /// </summary>
        public BlockingCollection<(string name, object[] args)> Callbacks { get; } = new BlockingCollection<(string, object[])>();

        /// <summary>What the test-submit and submit callbacks answer (a print service accepts with true).</summary>
        public Func<string, object[], bool?> Answer { get; set; } = (name, args) => null;

        /// <summary>
        /// A new job of the client from the default template of its type, with a raster file (made in the folder) that the
        /// client announced and sent when asked; the job file with its finished details, in the job.
        /// </summary>
        public LantavoJobFile NewJobWithAFile(LantavoJobTypes jobType, string folder)
        {
            // The custom id links the server's job-item result and the later file interaction to
            // this request.
            var customId = Guid.NewGuid();
            Channel.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = jobType });
            // The arguments follow ServiceCallbackHandleJobItemResult: [0] result, [1] customId,
            // [2] jobItem, [3] templateId, [4] templateJobItem.
            var constructed = Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult));
            Assert.Equal(LantavoJobItemResult.Success, constructed[0]);
            var image = EngineCoreTests.CreateImage(Directory.CreateDirectory(folder).FullName);
            var interactionId = Guid.NewGuid();
            // The file is detected against the template that the construction result returned in
            // argument [3].
            Channel.ServiceInitiateFileInteraction(interactionId, customId, LantavoInteractionCategory.FileForAdd, new LantavoFileInfoBasic(5, image), new LantavoFileDetectionOption { TemplateId = (Guid)constructed[3] });
            // Argument [2] is transferNeeded. It must be true, because the upload below is only
            // expected when the server asks for the file.
            Assert.True((bool)Next(nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply))[2]);
            // The upload follows the order begin, package, end, and the whole file goes in one
            // package.
            Channel.ServiceBeginSaveFile(interactionId);
            Channel.ServiceSaveFilePackage(interactionId, File.ReadAllBytes(image));
            Channel.ServiceEndSaveFile(interactionId);
            // Argument [2] of the finished callback is the job file with its detected details.
            var jobFile = (LantavoJobFile)Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleFileDetailFinished))[2];
            // The job file and its job item are linked both ways on the client object only; the
            // server is not called for this.
            jobFile.JobItem = (LantavoJobItem)constructed[2];
            jobFile.JobItem.JobFiles.Add(jobFile);
            return jobFile;
        }

        /// <summary>Waits for the next callback of that name and gives its arguments.</summary>
        public object[] Next(string name, int milliseconds = 30000)
        {
            // The deadline is fixed once, so callbacks with other names cannot stretch the total
            // wait past the given milliseconds.
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // Each take waits only for the time left. For example, with the default 30000 ms, a
            // non-matching callback that arrives after 10 s leaves about 20000 ms for the next
            // take. Math.Max clamps an overdue deadline to 0, because TryTake rejects negative
            // timeouts and treats -1 as infinite.
            while (Callbacks.TryTake(out var callback, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
            {
                // Callbacks with other names are taken off the queue and dropped, so a later Next
                // cannot see them.
                if (callback.name == name)
                {
                    return callback.args;
                }
            }

            // The message is the callback name that never came.
            throw new TimeoutException(name);
        }

        public void Dispose()
        {
            try
            {
                // Close does a graceful shutdown and throws CommunicationException when the
                // channel is faulted.
                _factory.Close();
            }
            catch (CommunicationException)
            {
                // Abort tears the factory down at once without the closing handshake.
                _factory.Abort();
            }
        }

        /// <summary>
        /// Each callback records itself under its own method name, which equals the interface
        /// member's name. This is how Next can match calls written as
        /// nameof(ILantavoServiceCallback.X).
        /// </summary>
        public void ServiceInformChanges(LantavoChanges changes) => Record(nameof(ServiceInformChanges), new object[] { changes });
        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason) => Record(nameof(ServiceCallbackInformAboutServerShutdown), new object[] { reason });
        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded) => Record(nameof(ServiceCallbackProcessFileInteractionReply), new object[] { interactionId, customId, transferNeeded });
        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, De.Lantavo.Common.FileSystem.LantavoFileInfoBasic fileInfoBasic, De.Lantavo.Common.FileSystem.LantavoFileDetectionOption fileDetectionOption) => Record(nameof(ServiceCallbackInitiateFileInteraction), new object[] { interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption });
        public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e) => Record(nameof(OnServiceAddPrinter), new object[] { e });
        public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e) => Record(nameof(OnServiceUpdatePrinter), new object[] { e });
        public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e) => Record(nameof(OnServiceDeletePrinter), new object[] { e });
        public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e) => Record(nameof(OnServiceExecuteHostPrinterFunction), new object[] { e });
        public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e) => Record(nameof(OnServiceExecuteHostPrinterResetCounter), new object[] { e });
        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId) => Record(nameof(ServiceCallbackBeginSaveFile), new object[] { interactionId, customId });
        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package) => Record(nameof(ServiceCallbackSaveFilePackage), new object[] { interactionId, customId, package });
        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId) => Record(nameof(ServiceCallbackEndSaveFile), new object[] { interactionId, customId });
        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId) => Record(nameof(ServiceCallbackCancelSaveFile), new object[] { interactionId, customId });
        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds) => Record(nameof(ServiceCallbackCancelFileDetailDetection), new object[] { interactionIds });
        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, De.Lantavo.Common.FileSystem.ILantavoFileInfoBasic fileInfoBasic, bool offlineWithPrint, bool detectColor) => Record(nameof(ServiceCallbackRequestFileDetailDetection), new object[] { interactionId, customId, fileInfoBasic, offlineWithPrint, detectColor });
        public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, De.Lantavo.Common.Model.LantavoJobFile jobFile) => Record(nameof(ServiceCallbackHandleFileDetailInitialized), new object[] { interactionId, customId, jobFile });
        public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, De.Lantavo.Common.Model.LantavoJobFile jobFile) => Record(nameof(ServiceCallbackHandleJobFileConstructed), new object[] { interactionId, customId, jobFile });
        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, De.Lantavo.Common.Model.LantavoJobFile jobFile) => Record(nameof(ServiceCallbackHandleFileDetailFinished), new object[] { interactionId, customId, jobFile });
        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, De.Lantavo.Common.Model.LantavoJobPage jobPage, De.Lantavo.Common.Model.LantavoPageDetail pageDetail, int indexWithinPageDetails) => Record(nameof(ServiceCallbackHandlePageDetailFinished), new object[] { interactionId, customId, jobPage, pageDetail, indexWithinPageDetails });
        public void ServiceCallbackReportTestEmailResult(Guid requestId, int smtpResult) => Record(nameof(ServiceCallbackReportTestEmailResult), new object[] { requestId, smtpResult });
        public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool success) => Record(nameof(ServiceCallbackHandleServerFileUpload), new object[] { requestId, success });
        public void ServiceCallbackHandleMailboxResponseError(Guid requestId, Exception exception) => Record(nameof(ServiceCallbackHandleMailboxResponseError), new object[] { requestId, exception });
        public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, De.Lantavo.Mailbox.LantavoMailboxResponse response) => Record(nameof(ServiceCallbackHandleMailboxResponseMailboxObjects), new object[] { requestId, response });
        public void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url) => Record(nameof(ServiceCallbackHandleMailboxAuthenticationNeeded), new object[] { request, url });
        public void ServiceCallbackTriggerUpdate(Guid requestId) => Record(nameof(ServiceCallbackTriggerUpdate), new object[] { requestId });
        public void ServiceCallbackVerifyUpdate(Guid requestId, string updatePackageLocation) => Record(nameof(ServiceCallbackVerifyUpdate), new object[] { requestId, updatePackageLocation });
        public void ServiceCallbackNotifyUpdatePackageStatus(Guid requestId, LantavoUpdatePackageStatus updatePackageStatus) => Record(nameof(ServiceCallbackNotifyUpdatePackageStatus), new object[] { requestId, updatePackageStatus });
        public void ServiceCallbackTriggerShutdown() => Record(nameof(ServiceCallbackTriggerShutdown), Array.Empty<object>());
        /// <summary>
        /// This is the only callback that returns a value and is not recorded. It always reports
        /// the current UTC time as the client's last activity.
        /// </summary>
        public DateTime ServiceCallbackRequestLastActivityDateTime() => DateTime.UtcNow;
        public void ServiceCallbackHandleJobItemResult(De.Lantavo.Common.Model.LantavoJobItemResult result, Guid? customId, De.Lantavo.Common.Model.LantavoJobItem jobItem, Guid templateId, De.Lantavo.Common.Model.LantavoJobItem templateJobItem) => Record(nameof(ServiceCallbackHandleJobItemResult), new object[] { result, customId, jobItem, templateId, templateJobItem });
        public void OnServiceInterruptPrintJobProcessing(De.Lantavo.Common.Model.LantavoPrintJobInterruptedEventArgs e) => Record(nameof(OnServiceInterruptPrintJobProcessing), new object[] { e });
        /// <summary>
        /// The server receives the Answer result (null by default) as the client's reply to the
        /// print set.
        /// </summary>
        public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e) => AnswerAndRecord(nameof(OnServiceTestSubmitPrintSet), new object[] { e });
        public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e) => AnswerAndRecord(nameof(OnServiceSubmitPrintSet), new object[] { e });
        public void ServiceCallbackPrinterPowerStateChanged(De.Lantavo.Common.Model.LantavoPrinterPowerState printerPowerState) => Record(nameof(ServiceCallbackPrinterPowerStateChanged), new object[] { printerPowerState });

        private void Record(string name, object[] args)
        {
            // Change notifications are never queued, so they cannot sit between the callbacks that
            // tests wait for.
            if (name != nameof(ServiceInformChanges))
            {
                Callbacks.Add((name, args));
            }
        }

        private bool? AnswerAndRecord(string name, object[] args)
        {
            // The call is recorded before Answer runs, so a waiting test sees it even if Answer
            // throws or blocks.
            Record(name, args);
            return Answer(name, args);
        }
    }
}
