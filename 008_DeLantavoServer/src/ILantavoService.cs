namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Model_NG = Common.Model;

    /// <summary>
    /// The service contract of the server: what the clients (rich client, touch client, print service, scan service) call
    /// on their session after <see cref="ServiceLogOn"/>; the server calls them back through <see cref="ILantavoServiceCallback"/>.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ILantavoServiceCallback))]
    public interface ILantavoService
    {
        [OperationContract]
        IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType);

        [OperationContract]
        void ServiceLogOff();

        [OperationContract]
        IEnumerable<string> ServiceGetStatus();

        [OperationContract]
        void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions);

        [OperationContract]
        void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate);

        [OperationContract]
        LantavoJobItemSubset ServiceGetJobItemSubset(long id);

        /// <summary>
        /// Opens the <see cref="LantavoJobItem"/> with the specified ID for the client of the current session.
        /// </summary>
        [OperationContract]
        void ServiceOpenJobItem(Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken);

        [OperationContract]
        IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue);

        [OperationContract]
        LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue);

        [OperationContract]
        void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        [OperationContract]
        void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken);

        [OperationContract]
        void ServiceUndoOpenJobItem(long jobItemId);

        [OperationContract]
        void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken);

        [OperationContract]
        LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus();

        [OperationContract]
        void ServiceSetPendingJobsQueueStatusPaused(bool paused);

        [OperationContract]
        void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly);

        [OperationContract]
        void ServiceReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds);

        [OperationContract]
        void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);

        [OperationContract]
        void ServiceUpdateJobObjectProgress(long jobObjectId, double progress);

        [OperationContract]
        void ServiceUpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges);

        [OperationContract]
        void ServiceUpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData);

        [OperationContract]
        void ServiceInformServerOnDetectedPrinter(string detectePrinter);

        [OperationContract]
        void ServiceUpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId);

        [OperationContract]
        void ServiceNotifyPrinterIdle(long printerId);

        /// <summary>
        /// Processes the reply of an <see cref="ServiceInitiateFileInteraction"/>.
        /// </summary>
        [OperationContract]
        void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        [OperationContract]
        void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        [OperationContract]
        void ServiceBeginSaveFile(Guid interactionId);

        [OperationContract]
        void ServiceEndSaveFile(Guid interactionId);

        [OperationContract]
        void ServiceCancelSaveFile(Guid interactionId);

        [OperationContract]
        void ServiceSaveFilePackage(Guid interactionId, byte[] package);

        [OperationContract]
        bool ServiceRequestStandardPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        [OperationContract]
        bool ServiceRequestTilePreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<GraphicsEngine.LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer);

        [OperationContract]
        bool ServiceRequestCustomPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize);

        [OperationContract]
        IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        [OperationContract]
        void ServiceCancelPreviewCreation(IEnumerable<Guid> requestIds);

        [OperationContract]
        void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        [OperationContract]
        void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        [OperationContract]
        void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        [OperationContract]
        void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers);

        [OperationContract]
        void ServiceSetPrinterDescriptionDisplayName(string newName);

        [OperationContract]
        IEnumerable<LantavoPrinterInfo> ServiceGetAvailablePrinterInfos();

        [OperationContract]
        [FaultContract(typeof(LantavoServiceArgumentFaultDetail))]
        void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter target);

        /// <summary>
        /// Gets the host printer <see cref="LantavoInstalledPrinter"/>.
        /// </summary>
        [OperationContract]
        LantavoInstalledPrinter ServiceGetInstalledPrinter();

        [OperationContract]
        void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction command, int additionalParameter);

        [OperationContract]
        void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod);

        /// <summary>
        /// Adds or updates the specified tag entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoTag.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateMediaTagsAsync(IEnumerable<LantavoTag> entries);

        /// <summary>
        /// Adds or updates the specified print mode tag entries and returns a task containing
        /// the results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined constants, the data record id is the
        /// <see cref="LantavoTag.Id"/> of the corresponding entry and the return value true,
        /// if the entry was successfully saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePrintModeTagsAsync(IEnumerable<LantavoPrintModeTag> entries);

        /// <summary>
        /// Returns a task with all all print mode tags.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoPrintModeTag>> ServiceGetPrintModeTagsAsync();

        /// <summary>
        /// Returns a task with a collection of all media tags.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoTag>> ServiceGetMediaTagsAsync();

        /// <summary>
        /// Adds or updates the specified page size helper entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePageSizeHelperAsync(IEnumerable<LantavoPageSizeHelper> entries);

        /// <summary>
        /// Adds or updates the specified page size group helper entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePageSizeGroupHelperAsync(IEnumerable<LantavoPageSizeGroupHelper> entries);

        /// <summary>
        /// Adds or updates the specified page size main group entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePageSizeMainGroupAsync(IEnumerable<LantavoPageSizeMainGroup> entries);

        /// <summary>
        /// Returns a task with all all page size main group entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoPageSizeMainGroup>> ServiceGetPageSizeMainGroupsAsync();

        /// <summary>
        /// Returns a task with all all page size helper entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoPageSizeHelper>> ServiceGetPageSizeHelpersAsync();

        /// <summary>
        /// Returns a task with all all page size group helper entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoPageSizeGroupHelper>> ServiceGetPageSizeGroupHelpersAsync();

        [OperationContract]
        LantavoMediaInfo ServiceGetMediaInfo(LantavoMediaIdentifier identifier);

        /// <summary>
        /// Given a <see cref="LantavoMediaPrintModeIdentifier"/>, this method returns a <see cref="LantavoMediaPrintModeVersionPath"/>.
        /// </summary>
        [OperationContract]
        LantavoMediaPrintModeVersionPath ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId);

        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Sets the list of LantavoTags assigned to a given media
        /// </summary>
        [OperationContract]
        void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        [OperationContract]
        void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);

        [OperationContract]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId);

        [OperationContract]
        long ServiceGetUniqueMediaIdForTarget(long targetId);

        [OperationContract]
        void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        [OperationContract]
        void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName);

        [OperationContract]
        void ServiceDeleteMedium(long mediaId, long mediaGroupId);

        [OperationContract]
        long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);

        [OperationContract]
        long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite);

        [OperationContract]
        void ServiceAssignIccUpload(Guid iccId, IEnumerable<LantavoMediaPrintModeIdentifier> printModes);

        [OperationContract]
        void ServiceSavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode);

        [OperationContract]
        LantavoPrintModeMetaInformation ServiceGetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId);

        /// <summary>
        /// Returns the active <see cref="LantavoPrintServiceInfo"/>s for all <see cref="ILantavoPrintServiceManager"/> implementations
        /// available on the server.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos();

        /// <summary>
        /// Called by a client application. Requests the transfer of the standard preview of the specified
        /// file page and returns true on success.
        /// </summary>
        [OperationContract]
        bool ServiceRequestStandardPreviewStream(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// Returns the bytes of the stored standard preview PNG of the specified file page,
        /// in case one is available.
        /// Otherwise returns null.
        /// </summary>
        [OperationContract]
        byte[] ServiceGetPreviewStream(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// Adds or updates the specified scan quality preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoScanQualityPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateScanQualityPresetsAsync(IEnumerable<LantavoScanQualityPreset> entries);

        /// <summary>
        /// Adds or updates the specified print quality preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoPrintQualityPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePrintQualityPresetsAsync(IEnumerable<LantavoPrintQualityPreset> entries);

        /// <summary>
        /// Adds or updates the specified file/format output preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoFileFormatOutputPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateFileFormatOutputPresetsAsync(IEnumerable<LantavoFileFormatOutputPreset> entries);

        /// <summary>
        /// Adds or updates the specified technical label preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoTechnicalLabelPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateTechnicalLabelPresetsAsync(IEnumerable<LantavoTechnicalLabelPreset> entries);

        /// <summary>
        /// Adds or updates the specified stamp preset entries and returns a task containing the
        /// results of the operation.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateStampPresetsAsync(IEnumerable<LantavoStampPreset> entries);

        /// <summary>
        /// Returns true on success.
        /// </summary>
        [OperationContract]
        bool ServiceRequestStampImageDownload(Guid? customId, LantavoImageEntry imageEntry);

        /// <summary>
        /// Returns true on success.
        /// </summary>
        [OperationContract]
        bool ServiceRequestIccDownload(Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);

        /// <summary>
        /// Adds or updates the specified folding preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoFoldingPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateFoldingPresetsAsync(IEnumerable<LantavoFoldingPreset> entries);

        /// <summary>
        /// Adds or updates the specified hpgl preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoHpglPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateHpglPresetsAsync(IEnumerable<LantavoHpglPreset> entries);

        /// <summary>
        /// Adds or updates the specified postscript preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoPsPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePsPresetsAsync(IEnumerable<LantavoPsPreset> entries);

        /// <summary>
        /// Adds or updates the specified scaling placement preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoScalingPlacementPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateScalingPlacementPresetsAsync(IEnumerable<LantavoScalingPlacementPreset> entries);

        /// <summary>
        /// Adds or updates the specified hotfolder preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoHotFolderPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateHotFolderPresetsAsync(IEnumerable<LantavoHotFolderPreset> entries);

        /// <summary>
        /// Adds or updates the specified email print preset entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoEmailPrintPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateEmailPrintPresetsAsync(IEnumerable<LantavoEmailPrintPreset> entries);

        /// <summary>
        /// Adds or updates the specified image preset entries and returns a task containing the
        /// results of the operation.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateImagePresetsAsync(IEnumerable<LantavoImageEntry> entries);

        /// <summary>
        /// Returns a task with all saved print quality presets. Depending on the server configuration, this may also
        /// include non-user presets normally provided by the <see cref="LantavoEngineJobManager"/>.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoPrintQualityPreset>> ServiceGetPrintQualityPresetsAsync();

        /// <summary>
        /// Returns a task with all all file/format output preset entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoFileFormatOutputPreset>> ServiceGetFileFormatOutputPresetsAsync();

        /// <summary>
        /// Returns a task with all all technical label preset entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoTechnicalLabelPreset>> ServiceGetTechnicalLabelPresetsAsync();

        /// <summary>
        /// Returns a task with all all scan quality preset entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoScanQualityPreset>> ServiceGetScanQualityPresetsAsync();

        /// <summary>
        /// Returns a task with all saved folding presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoFoldingPreset>> ServiceGetFoldingPresetsAsync();

        [OperationContract]
        Task<IEnumerable<LantavoScalingPlacementPreset>> ServiceGetScalingPlacementPresetsAsync();

        /// <summary>
        /// Returns a task with all saved stamp presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoStampPreset>> ServiceGetStampPresetsAsync();

        /// <summary>
        /// Returns a task with all saved color profiles.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoColorProfile>> ServiceGetColorProfilesAsync();

        /// <summary>
        /// Returns a task with all saved hpgl presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoHpglPreset>> ServiceGetHpglPresetsAsync();

        /// <summary>
        /// Returns a task with all saved postscript presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoPsPreset>> ServiceGetPsPresetsAsync();

        /// <summary>
        /// Returns a task with all saved font presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoFontEntry>> ServiceGetFontPresetsAsync();

        /// <summary>
        /// Returns a task with all saved image presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoImageEntry>> ServiceGetImagePresetsAsync();

        /// <summary>
        /// Returns a task with all saved hot folder presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoHotFolderPreset>> ServiceGetHotFolderPresetsAsync();

        /// <summary>
        /// Returns a task with all saved email print presets.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoEmailPrintPreset>> ServiceGetEmailPrintPresetsAsync();

        /// <summary>
        /// Authenticates under the principle of SINGLE sign-on.
        /// </summary>
        [OperationContract]
        Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(LantavoCredential credentials);

        [OperationContract]
        Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> ServiceRequestUserAuthenticationAsync(LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest);

        /// <summary>
        /// Triggers cancellation of a locally or externally authenticated user.
        /// </summary>
        [OperationContract]
        Task<bool> ServiceDisconnectUserAsync(Guid token);

        /// <summary>
        /// Adds or updates the specified user entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are in this case the possible results of
        /// <see cref="LantavoUserAccountingDbOperations.AddUpdateUser(int, string, string, string, string, string, string, bool, int, Guid[])"/>
        /// , the data record id is the <see cref="LantavoUser.Id"/> of the corresponding user and
        /// the return value true, if the user was successfully saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(int, bool)>> ServiceSaveUsersAsync(IEnumerable<LantavoUser> items, LantavoUser currentUser);

        /// <summary>
        /// Adds or updates the specified role entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are in this case the possible results of
        /// <see cref="LantavoUserAccountingDbOperations.AddUpdateRole(LantavoRole)"/>
        /// , the data record id is the <see cref="LantavoRole.Id"/> of the corresponding user and
        /// the return value true, if the user was successfully saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(int, bool)>> ServiceSaveRolesAsync(IEnumerable<LantavoRole> items);

        /// <summary>
        /// Returns a task with all user roles and features.
        /// </summary>
        [OperationContract]
        Task<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> ServiceGetAllUsersRolesAndFeaturesAsync();

        [OperationContract]
        Task<IEnumerable<LantavoAccountingFieldContainer>> ServiceGetAllAccountingFieldsAsync();

        [OperationContract]
        Task<IEnumerable<byte[]>> ServiceGetSessionSaltsAsync();

        /// <summary>
        /// Returns the public <see cref="LantavoRsaPublicKey"/>.
        /// </summary>
        [OperationContract]
        Task<string> ServiceGetPublicServerMasterKeyAsync();

        /// <summary>
        /// Saves all accounting items specified with the tag ID details.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(int, bool)>> ServiceSaveAccountingItemsAsync(IEnumerable<LantavoAccountingItem> items, int tagId);

        /// <summary>
        /// Gets the actual available domain groups.<br/>
        /// This method may be expensive, because retrieving domain group information from AD.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<string>> ServiceGetDomainGroupsAsync();

        /// <summary>
        /// Returns the current <see cref="LantavoSystemSetting"/>.<br/>
        /// <see cref="LantavoSystemSettingStatic"/> and <see cref="LantavoSystemSettingDynamic"/> will have default values only.
        /// </summary>
        [OperationContract]
        Model_NG.LantavoSystemSetting ServiceGetServerSetting();

        /// <summary>
        /// <para />Returns the current encrypted <see cref="LantavoCardReaderSetting"/>.
        /// <para />Returns <see langword="null"/> on error or if publicServerMasterKey is empty or null.
        /// </summary>
        [OperationContract]
        LantavoCardReaderSetting ServiceGetEncryptedCardReaderSettings(string publicServerMasterKey);

        /// <summary>
        /// Returns the current <see cref="LantavoSystemSettingStatic"/>.
        /// </summary>
        [OperationContract]
        LantavoSystemSettingStatic ServiceGetServerSettingStatic();

        /// <summary>
        /// Modifies the specified <see cref="LantavoSystemSetting"/>.<br/>
        /// <see cref="LantavoSystemSettingStatic"/> is ignored.
        /// <see cref="LantavoSystemSettingDynamic"/> is fully updated.
        /// </summary>
        [OperationContract]
        void ServiceUpdateServerSetting(Model_NG.LantavoSystemSetting setting);

        [OperationContract]
        void ServiceResetClearPgfCacheOnStartup();

        [OperationContract]
        LantavoScanCounter ServiceGetScanCounter();

        /// <summary>
        /// Updates the scan counter of the system settings <see cref="LantavoServerSetting"/>.
        /// </summary>
        [OperationContract]
        void ServiceUpdateScanCounter(LantavoScanCounter counter);

        [OperationContract]
        string ServiceGetScannerFirmware();

        [OperationContract]
        string ServiceGetScannerSerialNumber();

        [OperationContract]
        void ServiceUpdateScannerFirmware(string scannerFirmware);

        [OperationContract]
        void ServiceUpdateScannerSerialNumber(string serialNumber);

        /// <summary>
        /// Returns the current <see cref="LantavoTimeSetting"/>.
        /// </summary>
        [OperationContract]
        LantavoTimeSetting ServiceGetCurrentTimeSetting();

        /// <summary>
        /// Sets the server's time according to the given time and time zone settings.
        /// </summary>
        [OperationContract]
        void ServiceSetServerTime(DateTime time, string timeZoneId);

        [OperationContract]
        Model_NG.LantavoNetworkSetting ServiceGetCurrentNetworkSetting();

        /// <summary>
        /// Sets the addresses of the server's network configuration according to the supplied IPv4 and IPv6 setting.
        /// </summary>
        [OperationContract]
        LantavoSystemSettingResult ServiceSetNetworkSetting(Model_NG.LantavoNetworkSetting setting);

        /// <summary>
        /// Gets the count of the database tasks queue.
        /// </summary>
        [OperationContract]
        int ServiceGetDatabaseTasksQueueCount();

        [OperationContract]
        void ServiceDoReboot(bool doCleanQueue);

        /// <summary>
        /// Returns a <see cref="Tuple"/> with workgroup/standalone status and the name of the domain or workgroup.
        /// </summary>
        [OperationContract]
        (bool? isStandAlone, string domainOrWorkgroupName) ServiceGetDomainInformation();

        /// <summary>
        /// Joins the server with the given domain or workgroup.
        /// </summary>
        [OperationContract]
        bool ServiceJoinDomainOrWorkgroup(string domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting);

        /// <summary>
        /// Unjoins the server with the current domain.
        /// </summary>
        [OperationContract]
        bool ServiceUnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting);

        /// <summary>
        /// Request the download for preview stream
        /// </summary>
        [OperationContract]
        void ServiceRequestGraphicsEngineDownload(Guid? customId);

        [OperationContract]
        string ServiceGetGraphicsEngineVersion();

        [OperationContract]
        Task<bool> ServiceInstallUserAccountingDomainConnectionCertificateAsync(Byte[] rawData);

        [OperationContract]
        Task<bool> ServiceCheckUserAccountingDomainConnectionAsync(LantavoDomainSetting domainSetting);

        /// <summary>
        /// Gets the <see cref="LantavoConnectionState"/> for the user domain connection.
        /// </summary>
        [OperationContract]
        Task<LantavoConnectionState> ServiceGetUserAccountingDomainConnectionStateAsync();

        /// <summary>
        /// Asynchronously authenticates an accounting item and returns a task that can return result.
        /// </summary>
        [OperationContract]
        Task<LantavoAccountingItem> ServiceAuthenticateAccountingItemAsync(LantavoCredential credentials);

        /// <summary>
        /// Returns the <see cref="LantavoUserAccountingSetting"/>.
        /// </summary>
        [OperationContract]
        Task<LantavoUserAccountingSetting> ServiceGetUserAccountingSettingAsync();

        /// <summary>
        /// Updates the <see cref="LantavoUserAccountingSetting"/> and returns true on success.
        /// </summary>
        [OperationContract]
        Task<bool> ServiceUpdateAccountingSettingAsync(LantavoUserAccountingSetting setting);

        [OperationContract]
        IEnumerable<LantavoAccountingTierInfo> ServiceGetAccountingTierInfos(DateTime? month);

        /// <summary>
        /// Retrieves a collection of currently valid accounting tier entries.
        /// If there are not default entries or empty list is returned if getDefaultEntries is false.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoAccountingTierEntry> ServiceGetAccountingTierEntries(bool getDefaultEntries);

        /// <summary>
        /// Gets a collection of accounting tier months for wich data exist.
        /// </summary>
        [OperationContract]
        IEnumerable<DateTime> ServiceGetAccountingTierMonthsWithData();

        /// <summary>
        /// Creates entries for a new monetary tier structure and return the result of the operations.
        /// </summary>
        [OperationContract]
        bool ServiceApplyAccountingTierChanges(LantavoAccountingTiersChanges tierChanges);

        /// <summary>
        /// Returns true if the accounting tier eula was approved or if the eula is not shown (because there are no data).
        /// </summary>
        [OperationContract]
        bool ServiceIsAccountingTierEulaApproved();

        /// <summary>
        /// Marks the accounting tier eula as approved and return the result.
        /// </summary>
        [OperationContract]
        bool ServiceApproveAccountingTierEula();

        /// <summary>
        /// Gets a collection of available scanners directly from the scanner driver or from the cache if the driver is currently busy.<br/>
        /// If an exception occurs, an empty collection is returned.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoScanCommonPortable.LantavoScannerInfoNG> ServiceGetAvailableScanners();

        /// <summary>
        /// Returns a default template of the given job type.
        /// </summary>
        [OperationContract]
        LantavoJobTemplate ServiceGetDefaultTemplate(LantavoJobTypes jobType);

        /// <summary>
        /// Gets the template with the given Id.
        /// </summary>
        [OperationContract]
        LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate);

        [OperationContract]
        bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob);

        /// <summary>
        /// Creates a template using given <see cref="LantavoJobItem"/>.
        /// The reference pageIndex is used to set the template preview and has to be set if jobitem contains at least one page.
        /// </summary>
        [OperationContract]
        Guid ServiceCreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate);

        /// <summary>
        /// Retires the working template with the given Id.
        /// </summary>
        [OperationContract]
        void ServiceRetireWorkingTemplate(Guid templateId);

        [OperationContract]
        void ServiceDeleteTemplate(Guid templateId);

        [OperationContract]
        void ServiceRenameTemplate(Guid templateId, string newName);

        [OperationContract]
        void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate);

        /// <summary>
        /// Returns the collection of template subsets calculated for the user.<br/>
        /// An empty collection is returned on error.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets();

        /// <summary>
        /// Returns a task with all all notification entries.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<LantavoNotificationEntry>> ServiceGetNotificationsAsync();

        /// <summary>
        /// Adds or updates the specified notification entries and returns a task containing the
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateNotificationsAsync(IEnumerable<LantavoNotificationEntry> entries);

        [OperationContract]
        void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody);

        [OperationContract]
        void ServiceSendTestNotificationEmail(Guid id, LantavoNotificationEntry notificationEntry);

        [OperationContract]
        IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders();

        /// <summary>
        /// Returns all placeholders for stamps.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders();

        [OperationContract]
        void ServiceMailboxRequest(LantavoMailboxRequest mailboxRequest);

        [OperationContract]
        IEnumerable<LantavoMailboxInfo> ServiceGetMailboxes();

        [OperationContract]
        IEnumerable<LantavoMailboxType> ServiceGetAvailableMailboxModules();

        [OperationContract]
        void ServiceMailboxAuthentication(LantavoMailboxRequest request, bool canceled);

        /// <summary>
        /// Stores the authorization code in a thread-safe collection. Is triggered periodically until project sends stop flag.
        /// </summary>
        [OperationContract]
        void ServiceDispatchAuthorizationCode(Guid requestId, string authorizationCode);

        /// <summary>
        /// Adds or updates the specified mailbox information entries.
        /// </summary>
        [OperationContract]
        void ServiceAddUpdateMailboxes(IEnumerable<LantavoMailboxInfo> mailboxes);

        /// <summary>
        /// Creates a new instance of mailbox information based on the specified mailbox type.
        /// </summary>
        [OperationContract]
        LantavoMailboxInfo ServiceCreateMailbox(LantavoMailboxType mailboxType);

        [OperationContract]
        void ServiceEmptyMailbox(int mailboxId);

        [OperationContract]
        void ServiceTransferMailbox(int mailboxId, Guid transferId);

        [OperationContract]
        void ServiceUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus);

        [OperationContract]
        void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall);

        [OperationContract]
        void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState);

        [OperationContract]
        LantavoPrinterPowerState ServiceGetPrinterPowerState();

        [OperationContract]
        void ServiceSetLastActivityDateTime(DateTime lastActivityDateTime);

        [OperationContract]
        Task<bool> ServiceUpdateCardReaderSettingAsync(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode);

        [OperationContract]
        LantavoKeyCodeData ServiceGetLicenseData();

        [OperationContract]
        void ServiceSetKeyCode(string keyCode);

        [OperationContract]
        void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path);

        /// <summary>
        /// Processes a <see cref="LantavoJobItem"/> by the <see cref="LantavoAccountingLogManager"/>, if necessary.
        /// </summary>
        [OperationContract]
        void ServiceScanAccounting(LantavoJobItem jobItem);
    }
}
