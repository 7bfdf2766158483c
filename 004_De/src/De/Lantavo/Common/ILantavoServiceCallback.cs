namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using De.Lantavo.Printer;

    /// <summary>
    /// The callback contract of the service: what the server calls on every kind of client over the
    /// client's duplex session. The callbacks that give nothing back are one-way: the server does not
    /// wait for the client.
    /// </summary>
    public interface ILantavoServiceCallback
    {
        /// <summary>Tells the client what changed since the last call.</summary>
        /// <param name="changes">The changes.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceInformChanges(LantavoChanges changes);

        /// <summary>Tells the client that the server shuts down.</summary>
        /// <param name="reason">Why the server shuts down.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);

        /// <summary>Answers a file interaction the client initiated.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="transferNeeded">Whether the client must transfer the file.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);

        /// <summary>
        /// Offers the client a file of the server (or asks it for one of its own); the client answers
        /// with ServiceProcessFileInteractionReply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, FileSystem.LantavoFileInfoBasic fileInfoBasic, FileSystem.LantavoFileDetectionOption fileDetectionOption);

        /// <summary>Hands a print service a printer to serve.</summary>
        /// <param name="e">The printer.</param>
        [OperationContract(IsOneWay = true)]
        void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e);

        /// <summary>Hands a print service the changed printer it serves.</summary>
        /// <param name="e">The printer.</param>
        [OperationContract(IsOneWay = true)]
        void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e);

        /// <summary>Tells a print service that it no longer serves a printer.</summary>
        /// <param name="e">The id of the printer.</param>
        [OperationContract(IsOneWay = true)]
        void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e);

        /// <summary>Tells a print service to run a function on the host printer.</summary>
        /// <param name="e">The printer and the function.</param>
        [OperationContract(IsOneWay = true)]
        void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e);

        /// <summary>Tells a print service to set the counters of the host printer.</summary>
        /// <param name="e">The printer and the counters.</param>
        [OperationContract(IsOneWay = true)]
        void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e);

        /// <summary>Starts saving a file the server sends.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);

        /// <summary>Sends a package of a file the client saves.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="package">The bytes of the package.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);

        /// <summary>Ends saving a file the server sent.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);

        /// <summary>Cancels saving a file the server sent.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);

        /// <summary>Cancels the file detail detections of the given interactions.</summary>
        /// <param name="interactionIds">The interactions.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds);

        /// <summary>Asks the client to detect the file detail of a file itself.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="fileInfoBasic">The file.</param>
        /// <param name="offlineWithPrint">Whether the file is printed from an offline client.</param>
        /// <param name="detectColor">Whether the colors are detected too.</param>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FileSystem.LantavoFileInfoBasic))]
        void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, FileSystem.ILantavoFileInfoBasic fileInfoBasic, bool offlineWithPrint, bool detectColor);

        /// <summary>Sends the job file with the file detail as the size detection initialized it.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="jobFile">The job file.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, Model.LantavoJobFile jobFile);

        /// <summary>Sends the job file the server constructed for a file the client adds.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="jobFile">The job file.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, Model.LantavoJobFile jobFile);

        /// <summary>Sends the job file with the file detail when the size detection finished.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="jobFile">The job file.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, Model.LantavoJobFile jobFile);

        /// <summary>Sends the job page and page detail of a page whose size detection finished.</summary>
        /// <param name="interactionId">The interaction.</param>
        /// <param name="customId">The id the client gave the interaction.</param>
        /// <param name="jobPage">The job page.</param>
        /// <param name="pageDetail">The page detail.</param>
        /// <param name="indexWithinPageDetails">The index of the page in the file detail.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, Model.LantavoJobPage jobPage, Model.LantavoPageDetail pageDetail, int indexWithinPageDetails);

        /// <summary>Reports the result of a test e-mail.</summary>
        /// <param name="requestId">The request.</param>
        /// <param name="smtpResult">The SMTP reply code.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackReportTestEmailResult(Guid requestId, int smtpResult);

        /// <summary>Reports whether a file upload from the server succeeded.</summary>
        /// <param name="requestId">The request.</param>
        /// <param name="success">Whether the upload succeeded.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleServerFileUpload(Guid requestId, bool success);

        /// <summary>Tells the client that a mailbox request failed.</summary>
        /// <param name="requestId">The request.</param>
        /// <param name="exception">The error (a <see cref="Mailbox.LantavoMailboxError"/>).</param>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(Mailbox.LantavoMailboxError))]
        void ServiceCallbackHandleMailboxResponseError(Guid requestId, Exception exception);

        /// <summary>
        /// Answers a mailbox request of the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, Mailbox.LantavoMailboxResponse response);

        /// <summary>
        /// Asks the client to log on to a mailbox at the given address for the request.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url);

        /// <summary>Tells the update client to install an update.</summary>
        /// <param name="requestId">The request.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackTriggerUpdate(Guid requestId);

        /// <summary>Asks the update client to verify an update package.</summary>
        /// <param name="requestId">The request.</param>
        /// <param name="updatePackageLocation">Where the package lies.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackVerifyUpdate(Guid requestId, string updatePackageLocation);

        /// <summary>Tells the client that sent an update package whether it was verified.</summary>
        /// <param name="requestId">The update package.</param>
        /// <param name="updatePackageStatus">The result of the verification.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackNotifyUpdatePackageStatus(Guid requestId, LantavoUpdatePackageStatus updatePackageStatus);

        /// <summary>Tells the update client to shut the system down.</summary>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackTriggerShutdown();

        /// <summary>Asks the client for the time of its last user activity.</summary>
        /// <returns>The time in UTC.</returns>
        [OperationContract]
        DateTime ServiceCallbackRequestLastActivityDateTime();

        /// <summary>Hands a client the job item it asked for, with the template it was built from.</summary>
        /// <param name="result">How the request ended.</param>
        /// <param name="customId">The id the client gave the request.</param>
        /// <param name="jobItem">The job item; null when the request failed.</param>
        /// <param name="templateId">The id of the template; empty when there is none.</param>
        /// <param name="templateJobItem">The job item of the working template; null when none was made.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleJobItemResult(Model.LantavoJobItemResult result, Guid? customId, Model.LantavoJobItem jobItem, Guid templateId, Model.LantavoJobItem templateJobItem);

        /// <summary>Tells a print service to interrupt the printing of a job.</summary>
        /// <param name="e">The job and how it is interrupted.</param>
        [OperationContract(IsOneWay = true)]
        void OnServiceInterruptPrintJobProcessing(Model.LantavoPrintJobInterruptedEventArgs e);

        /// <summary>Asks a print service whether it takes a print set for a printer now.</summary>
        /// <param name="e">The printer.</param>
        /// <returns>True when the print service takes the set.</returns>
        [OperationContract]
        bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e);

        /// <summary>Hands a print service a print set to print.</summary>
        /// <param name="e">The print set.</param>
        /// <returns>True when the print service queued the set.</returns>
        [OperationContract]
        bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e);

        /// <summary>Tells the client that the host printer's power state changed.</summary>
        /// <param name="printerPowerState">The new power state.</param>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackPrinterPowerStateChanged(Model.LantavoPrinterPowerState printerPowerState);
    }
}
