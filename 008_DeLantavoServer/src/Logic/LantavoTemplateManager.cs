/*
 * Manages job templates of four kinds: default templates built in memory from the current printer
 * and the presets, working templates held only in memory and keyed by id, and user and last-job
 * templates kept by LantavoJobTemplateStorage. Lookups try working templates first, then storage,
 * then the defaults, which are built lazily. The defaults stay in sync through event handlers.
 * Printer changes revalidate or retarget them, and media changes reapply the default target. A
 * change to any preset they used clears them so they are built again. The constructor must run
 * first, then Initialize once, then the public methods, and Dispose last.
 */
namespace De.Lantavo.Server.Logic;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Interfaces;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;
using Ninject;
using static LantavoServerComponentsExtensions;

/// <summary>
/// All template operations except the constructor, Dispose, CalculateUserTemplateSubsetList and
/// ConstructWorkingTemplateFromJob throw ObjectDisposedException after Dispose. The operations that
/// check Initialized throw InvalidOperationException before Initialize.
/// </summary>
public class LantavoTemplateManager : ILantavoTemplateManager, IDisposable
{
    /// <summary>
    /// Read once from the server settings in the constructor and handed to
    /// LantavoJobTemplateStorage in Initialize.
    /// </summary>
    private readonly string _databaseDirectory;

    /// <summary>
    /// Templates that live only for the server's lifetime and are never written to storage. Each is
    /// stored as its bare job item, and GetTemplate wraps it in a new LantavoJobTemplate of type
    /// Working on every lookup.
    /// </summary>
    private readonly Dictionary<Guid, LantavoJobItem> _workingTemplates;
    /// <summary>
    /// Guards every read and write of _workingTemplates, because these methods can be called
    /// concurrently with each other.
    /// </summary>
    private readonly ReaderWriterLockSlim _workingTemplatesLock;

    /// <summary>
    /// Fixed ids of the default templates, so a client can ask for a default by the same id each
    /// time the defaults are rebuilt.
    /// </summary>
    private readonly Guid _defaultCopyMonoTemplateId = new Guid("D98472EA-A33F-41B7-BA50-3ABF6C45A94E");
    private readonly Guid _defaultCopyColorTemplateId = new Guid("A5222E83-4548-4FD9-ABB7-45368223F7AC");
    private readonly Guid _defaultPrintColorTemplateId = new Guid("C2641137-5679-4844-ACF5-2D75E597D7E5");
    private readonly Guid _defaultPrintMonoTemplateId = new Guid("9A2A15E2-B52F-4FB0-9CB5-D182790FC0F9");
    private readonly Guid _defaultScanMonoTemplateId = new Guid("94801EA0-F47B-419C-BD47-B6F67252BC06");
    private readonly Guid _defaultScanColorTemplateId = new Guid("C1545EBA-A34B-401F-8951-158CB926919B");
    private readonly Guid _defaultInfoSheetTemplateId = new Guid("B983129C-E465-45DE-AEEA-8C1757C39BE3");
    private readonly Guid _defaultFileRenamingTemplateId = new Guid("B5227CD0-B4D1-4472-958C-9D3B17D82769");
    
    /// <summary>
    /// Built lazily by CreateDefaultTemplates. Preset, target and media events may clear, modify or
    /// prune it at any time, so every access goes through _defaultTemplatesLock.
    /// </summary>
    private readonly List<LantavoJobTemplate> _defaultTemplates;
    /// <summary>
    /// True only after a CreateDefaultTemplates call that actually filled an empty list. Preset
    /// changes reset it to false, and ValidateDefaultTemplates sets it to whether any defaults
    /// survived. A false value makes the lookups try to build the defaults again.
    /// </summary>
    private bool _defaultTemplatesCreated;
    private readonly ReaderWriterLockSlim _defaultTemplatesLock;

    private readonly ILantavoTargetManager _targetManager;
    private readonly ILantavoMediaInfoSubsetProvider _mediaProvider;
    private readonly ILantavoListEntryProvider<LantavoFileFormatOutputPreset> _outputFileTypeProvider;
    private readonly ILantavoListEntryProvider<LantavoScanQualityPreset> _scanQualityPresetProvider;
    private readonly ILantavoStampPresetProvider _stampPresetProvider;

    /// <summary>
    /// Builds the job file structures and default presets used by every default template, and wraps
    /// the providers passed to the constructor.
    /// </summary>
    private readonly LantavoJobItemHelper _jobItemHelper;
    private readonly ILantavoSessionManager _sessionManager;
    private readonly ILantavoListEntryProvider<LantavoPrintQualityPreset> _printQualityPresetProvider;
    /// <summary>
    /// Presets whose PropertyChanged this manager has subscribed to, so a later change to any of
    /// them can invalidate the defaults that were built from it. Dispose unsubscribes them all.
    /// </summary>
    private readonly List<ILantavoListEntry> _usedPresets;
    private readonly ReaderWriterLockSlim _usedPresetsLock;

    /// <summary>
    /// Set only by Dispose(bool). Public methods check it before doing any work.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Set by Initialize after storage has been set up. There is no way to reset it, so Initialize
    /// succeeds exactly once.
    /// </summary>
    public bool Initialized { get; private set; }

    /// <summary>
    /// Ninject supplies the arguments. Only sessionManager and settingManager are mandatory.
    /// targetManager may be null, which means no printer is attached; mediaProvider is then not
    /// required either. The preset providers are used with null checks, so they may also be null.
    /// </summary>
    [Inject]
    public LantavoTemplateManager(
        ILantavoSessionManager sessionManager,
        ILantavoSettingManager settingManager,
        ILantavoTargetManager targetManager,
        ILantavoMediaInfoSubsetProvider mediaProvider,
        ILantavoPageSizeProvider pageSizeProvider,
        ILantavoColorProfileProvider colorProfileProvider,
        ILantavoListEntryProvider<LantavoPrintQualityPreset> printQualityPresetProvider,
        ILantavoListEntryProvider<LantavoScanQualityPreset> scanQualityPresetProvider,
        ILantavoListEntryProvider<LantavoFileFormatOutputPreset> outputFileTypeProvider,
        ILantavoListEntryProvider<LantavoHpglPreset> hpglPresetProvider,
        ILantavoListEntryProvider<LantavoPsPreset> postscriptPresetProvider,
        ILantavoStampPresetProvider stampPresetProvider,
        ILantavoListEntryProvider<LantavoFoldingPreset> foldingPresetProvider,
        ILantavoListEntryProvider<LantavoTechnicalLabelPreset> technicalLabelPresetProvider)
    {
        // settingManager is checked up front because the last line of the constructor dereferences
        // it to read the database directory.
        if (settingManager == null)
        {
            throw new ArgumentNullException(nameof(settingManager));
        }

        _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));

        _targetManager = targetManager;
        if (targetManager != null)
        {
            // The media provider is only needed alongside a target manager: both are used to apply
            // printer targets to job areas, and the media change event below is subscribed on it.
            _mediaProvider = mediaProvider ?? throw new ArgumentNullException(nameof(mediaProvider));
        }

        _outputFileTypeProvider = outputFileTypeProvider;
        _scanQualityPresetProvider = scanQualityPresetProvider;
        _printQualityPresetProvider = printQualityPresetProvider;
        _stampPresetProvider = stampPresetProvider;

        _defaultTemplates = new List<LantavoJobTemplate>();
        _defaultTemplatesLock = new ReaderWriterLockSlim();

        _workingTemplates = new Dictionary<Guid, LantavoJobItem>();
        _workingTemplatesLock = new ReaderWriterLockSlim();

        _usedPresetsLock = new ReaderWriterLockSlim();
        _usedPresets = new List<ILantavoListEntry>();

        // Both subscriptions are undone in Dispose under the same null check, so they stay paired.
        if (_targetManager != null)
        {
            _targetManager.TargetChanged += this.TargetManager_TargetChanged;

            _mediaProvider.MediaInfoSubsetsForTargetChanged += this.MediaManager_MediaInfosChanged;
        }

        // The helper receives the possibly null media provider and target manager unchanged,
        // together with every preset provider the templates use.
        _jobItemHelper = new LantavoJobItemHelper(
            _mediaProvider,
            _targetManager,
            pageSizeProvider,
            colorProfileProvider,
            _printQualityPresetProvider,
            hpglPresetProvider,
            postscriptPresetProvider,
            stampPresetProvider,
            foldingPresetProvider,
            technicalLabelPresetProvider);

        _databaseDirectory = settingManager.ServerSetting.DatabaseDirectory;
    }

    /// <summary>
    /// Must be called exactly once after construction and before any other template operation. A
    /// second call throws even if the first one succeeded.
    /// </summary>
    public void Initialize()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
        }

        // Passes FixupTemplate as a callback to the storage, so that stored templates can be
        // normalised to the current printer and default colour mode.
        LantavoJobTemplateStorage.Initialize(_databaseDirectory, this.FixupTemplate);

        // Set before building the defaults, so that the lookups which run later in this call, and
        // which check Initialized, already see the manager as ready.
        this.Initialized = true;

        // With a target manager but no known host printer, the printer-dependent defaults can't be
        // built yet. Creation is then deferred to the first GetDefaultTemplate or GetTemplate
        // call.
        if (_targetManager == null || _targetManager.HostPrinter != null)
        {
            _defaultTemplatesCreated = this.CreateDefaultTemplates();
        }
    }

    /// <summary>
    /// Filters the stored templates down to those of type User. Working, default and last-job
    /// templates are left out.
    /// </summary>
    public IReadOnlyList<LantavoJobTemplateSubset> CalculateUserTemplateSubsetList()
    {
        return LantavoJobTemplateStorage.CalculateJobTemplateSubsetList(x => x.TemplateType == LantavoTemplateType.User);
    }

    /// <summary>
    /// Returns the default template whose job type contains both the requested flags and the
    /// Template flag. Returns null for None or for a request that itself includes Template. For
    /// example, asking for CopyColor matches the default built with CopyColor | Template.
    /// </summary>
    public LantavoJobTemplate GetDefaultTemplate(LantavoJobTypes jobType)
    {
        LantavoJobTemplate result = null;

        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        if (jobType == LantavoJobTypes.None || jobType.HasFlag(LantavoJobTypes.Template))
        {
            return null;
        }

        // A failed first build is swallowed here, because a retry follows below if no match is
        // found.
        if (!_defaultTemplatesCreated)
        {
            try
            {
                _defaultTemplatesCreated = this.CreateDefaultTemplates();
            }

            catch (InvalidOperationException)
            {
            }
        }

        // Match by flags, not by id: the first default in list order that carries the requested
        // flags wins.
        result = this.FindDefaultTemplate(x => x.JobItem.JobType.HasFlag(jobType) && x.JobItem.JobType.HasFlag(LantavoJobTypes.Template));

        // This second build only adds templates when the list is empty. If the list already holds
        // entries, it returns false without adding any, which also sets the created flag to false,
        // and the second search returns the same null.
        if (result == null)
        {
            _defaultTemplatesCreated = this.CreateDefaultTemplates();
            result = this.FindDefaultTemplate(x => x.JobItem.JobType.HasFlag(jobType) && x.JobItem.JobType.HasFlag(LantavoJobTypes.Template));
        }

        return result;
    }

    /// <summary>
    /// Resolves an id in order: working templates, then stored templates, then the defaults. The
    /// result has its page list repaired with FixupJobPages. An unknown id is logged and returns
    /// null rather than throwing.
    /// </summary>
    public LantavoJobTemplate GetTemplate(Guid templateId)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        // The working item is wrapped in a new LantavoJobTemplate under the read lock.
        // FixupJobPages later runs on that item outside the lock.
        LantavoJobTemplate template = null;
        _workingTemplatesLock.EnterReadLock();
        try
        {
            if (_workingTemplates.TryGetValue(templateId, out var item))
            {
                template = new LantavoJobTemplate(item, templateId, LantavoTemplateType.Working);
            }
        }

        finally
        {
            _workingTemplatesLock.ExitReadLock();
        }

        if (template == null)
        {
            template = LantavoJobTemplateStorage.RetrieveJobTemplate(templateId);
        }

        if (template == null)
        {
            if (!_defaultTemplatesCreated)
            {
                _defaultTemplatesCreated = this.CreateDefaultTemplates();
            }

            // Last fallback after working copies and stored templates. This read of
            // _defaultTemplates takes the read lock, since event handlers may clear or change the
            // list under the write lock.
            template = this.FindDefaultTemplate(x => x.Id == templateId);
        }

        if (template == null)
        {
            LantavoTracer.TraceError("No template with id {0} found", templateId);
        }

        else
        {
            // Stored or working templates may have pages only inside their job files. Copying the
            // first page into the item's page list gives callers at least one page to work with.
            FixupJobPages(template.JobItem);
        }

        return template;
    }
    
    /// <summary>
    /// Always returns true. An id that no lookup can find becomes a new working template built from
    /// jobItem. Otherwise the found template's job item is updated from jobItem in place, and its
    /// calculated adaptive values are cleared.
    /// </summary>
    public bool UpdateTemplate(Guid templateId, LantavoJobItem jobItem)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        if (jobItem == null)
        {
            throw new ArgumentNullException(nameof(jobItem));
        }

        var template = this.GetTemplate(templateId);
        if (template == null)
        {
            // The new working template is built from the caller's jobItem itself, and that item is
            // stored in the dictionary as the working entry.
            template = new LantavoJobTemplate(jobItem, templateId, LantavoTemplateType.Working);
            // Cleared so that values calculated for the original job are worked out again for this
            // template.
            template.JobItem.ClearCalculatedAdaptiveValues();

            _workingTemplatesLock.EnterWriteLock();
            try
            {
                _workingTemplates[templateId] = template.JobItem;
            }

            finally
            {
                _workingTemplatesLock.ExitWriteLock();
            }

            LantavoTracer.TraceInfo("Created new working template with id {0}, as template to update wasn't found", templateId);

            return true;
        }

        // The two null arguments mean no extra file and no reference page, so only the item-level
        // settings are taken over.
        LantavoJobItemHelperStatic.UpdateJobTemplateFromJobItem(template.JobItem, jobItem, null, null);
        template.JobItem.ClearCalculatedAdaptiveValues();

        return true;
    }

    /// <summary>
    /// Builds a fresh working copy of any template that GetTemplate can find, stores it under a new
    /// random id and returns it. Returns null and logs a warning if the source id is unknown.
    /// Remove the copy with RetireWorkingTemplate once done with it, since working templates are
    /// never removed otherwise.
    /// </summary>
    public LantavoJobTemplate ConstructWorkingTemplate(Guid templateId)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        LantavoJobTemplate workingTemplate = null;
        var template = this.GetTemplate(templateId);

        if (template != null)
        {
            var workingTemplateId = Guid.NewGuid();

            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            // The Template flag is added to whatever type CreateJobItemStructure set, before the
            // source template's settings are copied over.
            jobItem.JobType |= LantavoJobTypes.Template;

            // Any scan, copy or print colour flag on the source selects a colour job file. For
            // example, a source of type PrintColor | Template gives isColor = true.
            var isColor = template.JobItem.JobType.HasAny(LantavoJobTypes.ScanColor | LantavoJobTypes.CopyColor | LantavoJobTypes.PrintColor);
            jobItem.JobFiles.Add(_jobItemHelper.CreateJobFileStructureForTemplate(isColor));

            LantavoJobItemHelperStatic.FillJobItemFromJobTemplate(jobItem, template.JobItem);

            workingTemplate = new LantavoJobTemplate(jobItem, workingTemplateId, LantavoTemplateType.Working);

            // Cleared after the fill, so that adaptive values taken over from the source are
            // calculated again for the new copy.
            jobItem.ClearCalculatedAdaptiveValues();

            _workingTemplatesLock.EnterWriteLock();
            try
            {
                _workingTemplates[workingTemplateId] = jobItem;
            }

            finally
            {
                _workingTemplatesLock.ExitWriteLock();
            }

            // Runs after the dictionary insert and outside the lock, on the same job item the
            // dictionary now holds.
            FixupJobPages(workingTemplate.JobItem);

            LantavoTracer.TraceInfo("Working template {0} created", workingTemplateId);
        }

        else
        {
            LantavoTracer.TraceWarning("Template {0} not found", templateId);
        }

        return workingTemplate;
    }

    /// <summary>
    /// Returns false when the id is not a working template. Stored and default templates are never
    /// touched here.
    /// </summary>
    public bool RetireWorkingTemplate(Guid templateId)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        bool removed = false;
        _workingTemplatesLock.EnterWriteLock();
        try
        {
            removed = _workingTemplates.Remove(templateId);
        }

        finally
        {
            _workingTemplatesLock.ExitWriteLock();
        }

        return removed;
    }

    /// <summary>
    /// Saves a job's settings as a named User template and returns its id. An existing User
    /// template with the same display name, the same user SID and a job type containing the job's
    /// flags is overwritten in place. Otherwise a new one is built from the colour print default
    /// and stored.
    /// </summary>
    public Guid CreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        if (jobItem == null)
        {
            throw new ArgumentNullException(nameof(jobItem));
        }

        // A job without pages is rejected, since a reference page is needed below.
        if (!jobItem.JobPages.Any())
        {
            throw new ArgumentException("Job has no pages", nameof(jobItem));
        }

        // An index outside the page list, including a negative one, falls back to the last page.
        // For example, with 3 pages and index 5, ElementAtOrDefault returns null and page index 2
        // is used.
        var referencePage = jobItem.JobPages.ElementAtOrDefault(referencePageIndex) ?? jobItem.JobPages.Last();

        // The first stored template matching all four conditions is changed in place and returned.
        // Null means none matched and a new template has to be created.
        var changedTemplate = LantavoJobTemplateStorage.UpdateFirstJobTemplate(
            x =>
                x.TemplateType == LantavoTemplateType.User
                && x.DisplayName == displayName
                && x.JobItem.JobType.HasFlag(jobItem.JobType)
                && x.JobItem.AccountingSetting.UserSid == userSid,
            template =>
            {
                LantavoJobItemHelperStatic.UpdateJobTemplateFromJobItem(template.JobItem, jobItem, null, referencePage);
                template.JobItem.LastSubmittedAt = DateTime.Now;
            });

        if (changedTemplate != null)
        {
            // An overwrite notifies the clients only when the changed template is a scan type. A
            // new template below notifies them in every case.
            if (changedTemplate.JobType.HasAny(LantavoJobTypes.ScanMono | LantavoJobTypes.ScanColor))
            {
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.TemplateChangedForPrint);
            }

            LantavoTracer.TraceInfo("Overwrote old template named '{0}' (ID {1}) with new settings.", changedTemplate.DisplayName, changedTemplate.Id);

            return changedTemplate.Id;
        }
        
        // The new template starts from the colour print default, so any settings that the job item
        // does not supply keep those defaults.
        var template = new LantavoJobTemplate(
            this.CreateDefaultTemplateForPrint(true),
            Guid.NewGuid(),
            LantavoTemplateType.User);

        LantavoJobItemHelperStatic.UpdateJobTemplateFromJobItem(template.JobItem, jobItem, null, referencePage);

        template.JobItem.LastSubmittedAt = DateTime.Now;
        template.JobItem.AccountingSetting.UserSid = userSid;
        // ConvertPrivacy is applied after the update from the job item, so the privacy requested
        // by the caller wins over any privacy flag copied from the job.
        template.JobItem.JobType = template.JobItem.JobType.ConvertPrivacy(isPrivate);
        template.DisplayName = displayName;

        FixupJobPages(template.JobItem);

        template.JobItem.ClearCalculatedAdaptiveValues();
        // Adaptive values are cleared before storing, so the stored copy carries no values
        // calculated for this job.
        LantavoJobTemplateStorage.StoreJobTemplate(template);
        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.TemplateChangedForPrint);

        LantavoTracer.TraceInfo("Saved new template named '{0}' (ID {1}).", template.DisplayName, template.Id);

        return template.Id;
    }

    /// <summary>
    /// Renames a stored template and notifies all clients. Throws ArgumentException when the
    /// storage has no template with that id, which includes working and default templates.
    /// </summary>
    public void RenameTemplate(Guid templateId, string newName)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        if (newName == null)
        {
            throw new ArgumentNullException(nameof(newName));
        }

        // UpdateJobTemplate returns null when no stored template has the id. That null is turned
        // into an ArgumentException here.
        if (LantavoJobTemplateStorage.UpdateJobTemplate(
                templateId,
                x =>
                {
                    x.DisplayName = newName;
                }) == null)
        {
            throw new ArgumentException("No template found to be modified");
        }

        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.TemplateChangedForPrint);
    }

    /// <summary>
    /// Sets the private or public flag on a stored template's job type and notifies all clients. An
    /// unknown id throws ArgumentException, the same way as in RenameTemplate.
    /// </summary>
    public void SetTemplatePrivacy(Guid templateId, bool isPrivate)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        if (LantavoJobTemplateStorage.UpdateJobTemplate(
                templateId,
                x =>
                {
                    x.JobItem.JobType = x.JobItem.JobType.ConvertPrivacy(isPrivate);
                }) == null)
        {
            throw new ArgumentException("No template found to be modified");
        }

        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.TemplateChangedForPrint);
    }

    /// <summary>
    /// Deletion only hides the stored template by setting IsVisible to false; the record stays in
    /// storage. An unknown id is ignored here, yet all clients are still notified.
    /// </summary>
    public void DeleteTemplate(Guid templateId)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        LantavoJobTemplateStorage.UpdateJobTemplate(
            templateId,
            x =>
            {
                x.JobItem.IsVisible = false;
            });

        _sessionManager.AddChangeInfoToAllClients(LantavoChanges.TemplateChangedForPrint);
    }

    /// <summary>
    /// Keeps one last-job template per client and job type, and updates it from the job just
    /// submitted. The template's id is returned whether storing succeeded or an ArgumentException
    /// was logged.
    /// </summary>
    public Guid SaveLastJobTemplate(Guid clientId, LantavoJobItem jobItem)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        if (jobItem == null)
        {
            throw new ArgumentNullException(nameof(jobItem));
        }

        // The Cut flag is masked out of the job's type before matching. For example, a ScanColor |
        // Cut job finds the client's stored ScanColor last-job template.
        var template = LantavoJobTemplateStorage.RetrieveFirstJobTemplate(
                x => 
                    x.TemplateType == LantavoTemplateType.LastUser
                    && x.ClientId == clientId
                    && x.JobItem.JobType.HasFlag(jobItem.JobType & ~LantavoJobTypes.Cut));

        // No stored match gives a new LastUser template from the colour print default. It is bound
        // to the client, so the query above finds it next time.
        if (template == null)
        {
            template = new LantavoJobTemplate(
                    this.CreateDefaultTemplateForPrint(true),
                    Guid.NewGuid(),
                    LantavoTemplateType.LastUser) { ClientId = clientId };
        }

        // An ArgumentException from the update or the store is logged and not rethrown, so a
        // failure here does not fail the job submission that called this.
        try
        {
            // the most recent relevant page is last unless a currently scanned page is in the template
            // if the page is in work this must not be used
            var referencePage = jobItem.JobPages.LastOrDefault(
                x => !x.GetStatuses().HasFlag(LantavoProcessingStatuses.Image)
                    || (x.JobFile.ScanSetting != null
                        && !x.JobFile.ScanSetting.ScanStatus.HasFlag(LantavoProcessingStatuses.AnyWork)));

            // referencePage may be null when no page qualifies. It is passed on to the update as
            // is.
            LantavoJobItemHelperStatic.UpdateJobTemplateFromJobItem(template.JobItem, jobItem, null, referencePage);
            template.JobItem.LastSubmittedAt = DateTime.Now;
            FixupJobPages(template.JobItem);
            template.JobItem.ClearCalculatedAdaptiveValues();
            LantavoJobTemplateStorage.StoreJobTemplate(template);

            LantavoTracer.TraceInfo("Saved last job template from job {0}.", jobItem.Id);
        }

        catch (ArgumentException ex)
        {
            LantavoTracer.TraceExceptionMessageAndType(ex, "Cannot save last job template.");
        }

        // If storing failed and the template was built newly above, this id belongs to a template
        // that was never stored.
        return template.Id;
    }

    /// <summary>
    /// Builds an in-memory template from a running job for the given client and stores it among the
    /// working templates. This method checks neither disposal nor initialisation. A null job
    /// returns null. Argument and invalid-operation errors are logged and not thrown.
    /// </summary>
    public LantavoJobTemplate ConstructWorkingTemplateFromJob(LantavoJobItem jobItem, Guid clientId)
    {
        LantavoJobTemplate workingTemplate = null;

        if (jobItem != null)
        {
            try
            {
                // default(LantavoTemplateType) is used as the type here, unlike the explicit
                // Working type that the other working templates get.
                workingTemplate = new LantavoJobTemplate(
                    this.CreateDefaultTemplateForPrint(true),
                    Guid.NewGuid(),
                    default(LantavoTemplateType)) { ClientId = clientId };

                if (workingTemplate != null)
                {
                    // the most recent relevant page is last unless a currently scanned page is in the template
                    // if the page is in work this must not be used
                    var referencePage = jobItem.JobPages.LastOrDefault(
                        x => !x.GetStatuses().HasFlag(LantavoProcessingStatuses.Image)
                            || (x.JobFile.ScanSetting != null
                                && !x.JobFile.ScanSetting.ScanStatus.HasFlag(LantavoProcessingStatuses.AnyWork)));

                    // Same reference page rule as in SaveLastJobTemplate. Adaptive values are not
                    // cleared for this template.
                    LantavoJobItemHelperStatic.UpdateJobTemplateFromJobItem(workingTemplate.JobItem, jobItem, null, referencePage);
                    FixupJobPages(workingTemplate.JobItem);

                    // Registered under the template's own new id, so GetTemplate and
                    // RetireWorkingTemplate can find it by workingTemplate.Id.
                    _workingTemplatesLock.EnterWriteLock();
                    try
                    {
                        _workingTemplates[workingTemplate.Id] = workingTemplate.JobItem;
                    }

                    finally
                    {
                        _workingTemplatesLock.ExitWriteLock();
                    }
                }
            }

            catch (ArgumentException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, "Cannot extract template from job.");
            }

            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, "Cannot extract template from job.");
            }

        }

        return workingTemplate;
    }

    /// <summary>
    /// Returns the first stored last-job template of the client whose type contains jobType, or
    /// null. With jobType None every last-job template of the client matches, because HasFlag with
    /// a zero value is always true.
    /// </summary>
    public LantavoJobTemplate GetLastJobTemplate(Guid clientId, LantavoJobTypes jobType)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }

        if (!this.Initialized)
        {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
        }

        return LantavoJobTemplateStorage.RetrieveFirstJobTemplate(
            x => x.TemplateType == LantavoTemplateType.LastUser
            && x.ClientId == clientId
            && x.JobItem.JobType.HasFlag(jobType));
    }

    /// <summary>
    /// The standard dispose pattern. Only the managed path releases anything, and a second call
    /// does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _workingTemplatesLock?.Dispose();
                _defaultTemplatesLock?.Dispose();

                // Must run before _usedPresetsLock is disposed, because it takes that lock to
                // unsubscribe from the presets.
                this.ClearRegisteredPresets();
                _usedPresetsLock?.Dispose();

                // Mirrors the conditional subscription in the constructor, so both handlers are
                // removed only where they were added.
                if (_targetManager != null)
                {
                    _targetManager.TargetChanged -= this.TargetManager_TargetChanged;

                    _mediaProvider.MediaInfoSubsetsForTargetChanged -= this.MediaManager_MediaInfosChanged;
                }
            }

            _disposed = true;
        }
    }

    public void Dispose()
    {
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// ISO sizes when the host printer is metric, and also when no target manager or no host
    /// printer exists. ANSI sizes only for a known non-metric printer.
    /// </summary>
    private LantavoMediaSizeGroup GetMediaSizeGroup()
    {
        return _targetManager?.HostPrinter?.IsMetric ?? true
            ? LantavoMediaSizeGroup.MediaGroupIso
            : LantavoMediaSizeGroup.MediaGroupAnsi;
    }

    /// <summary>
    /// Without a target manager there is no printer to apply, so the job area keeps whatever the
    /// structure helper gave it.
    /// </summary>
    private void HandlePrintQualityPresetPrintModeTagIdForMonoOrColorCopy(LantavoJobArea jobArea, int printModeTagId, bool isColor)
    {
        if (_targetManager != null)
        {
            LantavoJobItemHelper.ApplyDefaultTargetToJobArea(_targetManager, _mediaProvider, jobArea, printModeTagId, isColor);
        }
    }

    /// <summary>
    /// The printer's plain margins, or a new border object when no printer is known.
    /// </summary>
    private LantavoMillimeterBorderPlain GetPlacementSettingBorderForInfoOrCalibrationSheet()
    {
        return _targetManager?.HostPrinter?.PrinterMillimeterBorder(LantavoMarginType.PlainMargin) ?? new LantavoMillimeterBorderPlain();
    }

    /// <summary>
    /// Fills the empty default list under the write lock and returns true only if it filled it.
    /// Each template is built in its own try block, so one InvalidOperationException skips only
    /// that template. Copy, print, info and calibration defaults need a target manager; the scan
    /// and renaming defaults are built without one.
    /// </summary>
    private bool CreateDefaultTemplates()
    {
        var templatesCreated = false;

        _defaultTemplatesLock.EnterWriteLock();
        try
        {
            // A non-empty list is left as it is, and the call returns false. Only a clear from a
            // preset change or a prune in ValidateDefaultTemplates lets the defaults be built
            // again.
            if (!_defaultTemplates.Any())
            {
                // These printer-based defaults depend on the target manager. Without one, only the
                // scan and renaming defaults exist.
                if (_targetManager != null)
                {
                    try
                    {
                        var template = this.CreateDefaultTemplateForCopy(false);
                        FixupJobPages(template);
                        _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultCopyMonoTemplateId, LantavoTemplateType.Default));
                        LantavoTracer.TraceInfo("Successfully created copy template mono.");
                    }

                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceError("Default copy template mono could not be created. Error: {0}", ex.Message);
                    }

                    try
                    {
                        var template = this.CreateDefaultTemplateForCopy(true);
                        FixupJobPages(template);
                        _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultCopyColorTemplateId, LantavoTemplateType.Default));
                        LantavoTracer.TraceInfo("Successfully created copy template color.");
                    }

                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceError("Default copy template color could not be created. Error: {0}", ex.Message);
                    }

                    try
                    {
                        var template = this.CreateDefaultTemplateForPrint(true);
                        FixupJobPages(template);
                        _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultPrintColorTemplateId, LantavoTemplateType.Default));
                        LantavoTracer.TraceInfo("Successfully created print template color.");
                    }

                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceError("Default print template color could not be created. Error: {0}", ex.Message);
                    }

                    try
                    {
                        var template = this.CreateDefaultTemplateForPrint(false);
                        FixupJobPages(template);
                        _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultPrintMonoTemplateId, LantavoTemplateType.Default));
                        LantavoTracer.TraceInfo("Successfully created print template mono.");
                    }

                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceError("Default print template mono could not be created. Error: {0}", ex.Message);
                    }

                    try
                    {
                        var template = this.CreateDefaultTemplateForInfoOrCalibrationSheet(false);
                        FixupJobPages(template);
                        _defaultTemplates.Add(new LantavoJobTemplate(
                                                template,
                                                _defaultInfoSheetTemplateId,
                                                LantavoTemplateType.Default));
                        LantavoTracer.TraceInfo("Successfully created info sheet template.");
                    }

                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceError("Default info sheet template could not be created. Error: {0}", ex.Message);
                    }

                    try
                    {
                        // The calibration default is added under the same id as the info sheet
                        // default, so a lookup by that id returns whichever comes first in the
                        // list.
                        var template = this.CreateDefaultTemplateForInfoOrCalibrationSheet(true);
                        FixupJobPages(template);
                        _defaultTemplates.Add(new LantavoJobTemplate(
                                                template,
                                                _defaultInfoSheetTemplateId,
                                                LantavoTemplateType.Default));
                        LantavoTracer.TraceInfo("Successfully created calibration sheet template.");
                    }

                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceError("Default calibration sheet template could not be created. Error: {0}", ex.Message);
                    }
                }

                try
                {
                    var template = this.CreateDefaultTemplateForScan(true);
                    FixupJobPages(template);
                    _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultScanColorTemplateId, LantavoTemplateType.Default));
                    LantavoTracer.TraceInfo("Successfully created scan template color.");
                }

                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceError("Default scan template color could not be created. Error: {0}", ex.Message);
                }

                try
                {
                    var template = this.CreateDefaultTemplateForScan(false);
                    FixupJobPages(template);
                    _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultScanMonoTemplateId, LantavoTemplateType.Default));
                    LantavoTracer.TraceInfo("Successfully created scan template mono.");
                }

                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceError("Default scan template mono could not be created. Error: {0}", ex.Message);
                }

                try
                {
                    var template = this.CreateDefaultTemplateForFileRenaming();
                    FixupJobPages(template);
                    _defaultTemplates.Add(new LantavoJobTemplate(template, _defaultFileRenamingTemplateId, LantavoTemplateType.Default));
                    LantavoTracer.TraceInfo("Successfully created file renaming template.");
                }

                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceError("Default renaming file template could not be created. Error: {0}", ex.Message);
                }

                // Set once the build has run, even if every individual template failed and the
                // list is still empty.
                templatesCreated = true;
            }
        }

        finally
        {
            _defaultTemplatesLock.ExitWriteLock();
        }

        // Called only after the write lock is released: the lock is non-recursive by default, and
        // this method takes the read lock. It runs even when nothing new was built.
        this.UpdateMediaFormatForDefaultTemplates();

        return templatesCreated;
    }

    /// <summary>
    /// Holds the read lock only for the search. The returned template object is then used by the
    /// caller without the lock.
    /// </summary>
    private LantavoJobTemplate FindDefaultTemplate(Func<LantavoJobTemplate, bool> predicate)
    {
        _defaultTemplatesLock.EnterReadLock();
        try
        {
            return _defaultTemplates.FirstOrDefault(predicate);
        }

        finally
        {
            _defaultTemplatesLock.ExitReadLock();
        }
    }

    /// <summary>
    /// If the job item's own page list is empty, the first page of its first job file is copied
    /// into it. When there are no files or no pages, or the list already has pages, the item is
    /// left unchanged.
    /// </summary>
    private static void FixupJobPages(LantavoJobItem template)
    {
        if (!template.JobPages.Any())
        {
            var file = template.JobFiles.FirstOrDefault();
            if (file != null)
            {
                var page = file.JobPages.FirstOrDefault();
                if (page != null)
                {
                    template.JobPages.Add(page);
                }
            }
        }
    }

    /// <summary>
    /// Builds a one-file, one-page copy template. The job type records the requested colour, while
    /// the job file, scan setting and print mode fall back to mono when the printer does not report
    /// colour support.
    /// </summary>
    private LantavoJobItem CreateDefaultTemplateForCopy(bool isColor)
    {
        var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
        jobItem.JobType = (isColor ? LantavoJobTypes.CopyColor : LantavoJobTypes.CopyMono) | LantavoJobTypes.Template;
        jobItem.SetCollate = false;
        
        // This is also true when no target manager or no host printer exists, so colour is only
        // kept for a printer that reports it supports colour.
        if (_targetManager?.HostPrinter?.PrinterDescription?.SupportsColor != true)
        {
            isColor = false;
        }

        var jobFile =
            _jobItemHelper.CreateJobFileStructureForTemplate(isColor);

        jobFile.ScanSetting = this.CreateDefaultScanSetting(isColor);
        jobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.Scanned;

        // Set after the default scan setting, so mono copies use 600 in place of the 300 that
        // CreateDefaultScanSetting sets.
        if (!isColor)
        {
            jobFile.ScanSetting.OutputResolution = 600;
        }

        jobItem.JobFiles.Add(jobFile);
        jobItem.JobPages.Add(jobFile.JobPages.First());

        var jobArea = jobItem.AllJobAreas().First();
        jobArea.UserRotation = LantavoRotation.Automatic;

        // Prefers the public, visible, active print quality preset with Id 4, and otherwise takes
        // the first such preset. With no provider or no matching preset, printQuality is null and
        // the print quality setting comes from the job file structure.
        var printQuality = this._printQualityPresetProvider?.ActiveListEntries.Where(x => x.IsPublicVisibleActive()).FirstOrDefault(x => x.Id == 4)
                      ?? this._printQualityPresetProvider?.ActiveListEntries.Where(x => x.IsPublicVisibleActive()).FirstOrDefault();
        
        if (printQuality != null)
        {
            jobArea.PrintQualitySetting = new LantavoPrintQualitySetting();
            jobArea.PrintQualitySetting.CreateFilters();

            printQuality.ApplySettingTo(jobArea.PrintQualitySetting);
            // Applies the printer target to the area using the preset's print mode tag id and the
            // adjusted isColor flag.
            this.HandlePrintQualityPresetPrintModeTagIdForMonoOrColorCopy(jobArea, printQuality.PrintModeTagId, isColor);

            this.RegisterPreset(printQuality);
        }

        jobArea.PrintQualitySetting.ColorMode = LantavoColorMode.Auto;

        foreach (var preset in _jobItemHelper.DefaultPresets())
        {
            this.RegisterPreset(preset);
        }

        return jobItem;
    }

    /// <summary>
    /// Subscribes once per preset: null values and presets already in the list are skipped, so
    /// rebuilding the defaults does not add handlers twice.
    /// </summary>
    private void RegisterPreset(ILantavoListEntry value)
    {
        _usedPresetsLock.EnterWriteLock();
        try
        {
            if (value != null && !_usedPresets.Contains(value))
            {
                _usedPresets.Add(value);
                value.PropertyChanged += Preset_PropertyChanged;
            }
        }

        finally
        {
            _usedPresetsLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Sets the ISO or ANSI size group on every default. Only the items change, not the list
    /// itself, so the read lock is enough here.
    /// </summary>
    private void UpdateMediaFormatForDefaultTemplates()
    {
        var mediaSizeGroup = this.GetMediaSizeGroup();

        _defaultTemplatesLock.EnterReadLock();
        try
        {
            foreach (var template in _defaultTemplates)
            {
                template.JobItem.MediaSizeGroup = mediaSizeGroup;
            }
        }

        finally
        {
            _defaultTemplatesLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Reapplies the printer target to the first job area of each default, keeping the area's
    /// current print mode tag id. Used after media information changes.
    /// </summary>
    private void UpdateMediaForDefaultTemplate()
    {
        _defaultTemplatesLock.EnterReadLock();

        try
        {
            foreach (var template in _defaultTemplates)
            {
                // Only the first area is updated. The default templates built above each have one
                // file with one page.
                var jobArea = template.JobItem.AllJobAreas().First();

                var isColor = template.JobItem.JobType.HasAny(LantavoJobTypes.ScanColor | LantavoJobTypes.CopyColor | LantavoJobTypes.PrintColor);

                LantavoJobItemHelper.ApplyDefaultTargetToJobArea(
                    _targetManager, 
                    _mediaProvider, 
                    jobArea, 
                    jobArea.PrintModeIdentifier.TagId, 
                    isColor);
            }
        }

        finally
        {
            _defaultTemplatesLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Unsubscribes from every tracked preset and empties the list, so nothing refers to this
    /// manager through preset events after Dispose.
    /// </summary>
    private void ClearRegisteredPresets()
    {
        _usedPresetsLock.EnterWriteLock();
        try
        {
            foreach (var entry in _usedPresets)
            {
                if (entry != null)
                {
                    entry.PropertyChanged -= this.Preset_PropertyChanged;
                }
            }

            _usedPresets.Clear();
        }

        finally
        {
            _usedPresetsLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Builds a one-file, one-page print template with automatic colour mode on every area.
    /// CreateTemplate, SaveLastJobTemplate and ConstructWorkingTemplateFromJob also use it as their
    /// starting point.
    /// </summary>
    private LantavoJobItem CreateDefaultTemplateForPrint(bool isColor)
    {
        var template = LantavoJobItemHelperStatic.CreateJobItemStructure();
        template.JobType = (isColor ? LantavoJobTypes.PrintColor : LantavoJobTypes.PrintMono) | LantavoJobTypes.Template;

        var jobFile =
            _jobItemHelper.CreateJobFileStructureForTemplate(isColor);

        template.JobFiles.Add(jobFile);
        template.JobPages.Add(jobFile.JobPages.First());

        foreach (var jobArea in template.AllJobAreas())
        {
            jobArea.PrintQualitySetting.ColorMode = LantavoColorMode.Auto;
        }

        // The default presets are registered here too, so a later change to one of them clears the
        // defaults built from them.
        foreach (var preset in _jobItemHelper.DefaultPresets())
        {
            this.RegisterPreset(preset);
        }

        return template;
    }

    /// <summary>
    /// Built from the mono print default; only the job type, the inked area flag of the first page
    /// and the placement are changed.
    /// </summary>
    private LantavoJobItem CreateDefaultTemplateForInfoOrCalibrationSheet(bool forCalibration)
    {
        var template = this.CreateDefaultTemplateForPrint(false);
        template.JobType = (forCalibration ? LantavoJobTypes.Calibration : LantavoJobTypes.Info) | LantavoJobTypes.Template;

        template.JobPages.First().IsInkedArea = forCalibration;

        var pageBorder = this.GetPlacementSettingBorderForInfoOrCalibrationSheet();
        // The largest printer margin is used on all four sides. For example, margins of top 5,
        // bottom 12, left 3 and right 3 give a border of 12 on every side.
        var maxBorder = Math.Max(Math.Max(pageBorder.Top, pageBorder.Bottom), Math.Max(pageBorder.Left, pageBorder.Right));

        var jobArea = template.AllJobAreas().First();
        jobArea.PlacementSetting.PlacementMode = LantavoPlacementMode.UsePlainMargin;
        jobArea.PlacementSetting.Border.Top = maxBorder;
        jobArea.PlacementSetting.Border.Bottom = maxBorder;
        jobArea.PlacementSetting.Border.Left = maxBorder;
        jobArea.PlacementSetting.Border.Right = maxBorder;

        return template;
    }

    /// <summary>
    /// Builds a one-file, one-page scan template. Its job file carries the default scan setting for
    /// the requested colour mode.
    /// </summary>
    private LantavoJobItem CreateDefaultTemplateForScan(bool isColor)
    {
        var template = LantavoJobItemHelperStatic.CreateJobItemStructure();
        template.JobType = (isColor ? LantavoJobTypes.ScanColor : LantavoJobTypes.ScanMono) | LantavoJobTypes.Template;
        template.SetCollate = false;

        var jobFile =
            _jobItemHelper.CreateJobFileStructureForTemplate(isColor);

        jobFile.ScanSetting = this.CreateDefaultScanSetting(isColor);

        template.JobFiles.Add(jobFile);
        template.JobPages.Add(jobFile.JobPages.First());

        // Every job object is marked StampsAdded on the default scan template.
        foreach (var jobObject in template.AllJobObjects())
        {
            jobObject.Status = LantavoProcessingStatuses.StampsAdded;
        }

        foreach (var preset in _jobItemHelper.DefaultPresets())
        {
            this.RegisterPreset(preset);
        }

        return template;
    }

    /// <summary>
    /// Builds a renaming template on a colour job file, with full colour and a right 90 degree
    /// rotation on every area.
    /// </summary>
    private LantavoJobItem CreateDefaultTemplateForFileRenaming()
    {
        var template = LantavoJobItemHelperStatic.CreateJobItemStructure();
        template.JobType = LantavoJobTypes.Renaming | LantavoJobTypes.Template;

        var jobFile =
            _jobItemHelper.CreateJobFileStructureForTemplate(true /*isColor*/);

        template.JobFiles.Add(jobFile);
        template.JobPages.Add(jobFile.JobPages.First());

        foreach (var jobArea in template.AllJobAreas())
        {
            jobArea.PrintQualitySetting.ColorMode = LantavoColorMode.Full;

            jobArea.UserRotation = LantavoRotation.Right90; //clockwise
        }

        foreach (var preset in _jobItemHelper.DefaultPresets())
        {
            this.RegisterPreset(preset);
        }

        return template;
    }

    /// <summary>
    /// Builds the default scan setting. Fixed values come first. The first public, visible, active
    /// stamp preset follows, then a scan quality preset that may override values set before it, and
    /// last a PDF output preset that fits the colour depth. Each preset used is registered for
    /// change tracking.
    /// </summary>
    private LantavoScanSetting CreateDefaultScanSetting(bool isColor)
    {
        var scanSetting = new LantavoScanSetting
        { 
            ScanMode = LantavoCutMode.EcoCut,
            AutomaticHeight = true,
            AutomaticWidth = true,
            DoDeskew = true,
            DoInvert = false,
            DoDespeckle = false,
            Mirroring = LantavoMirroring.Automatic,
            Rotation = LantavoRotation.Right90,
            ScalingFactor = 1,
        };

        // The stamp provider is cast to the list entry provider interface in order to reach its
        // active entries. A null provider leaves StampId unset.
        var defaultStampPreset =
            ((ILantavoListEntryProvider<LantavoStampPreset>)_stampPresetProvider)?.ActiveListEntries.FirstOrDefault(x => x.IsPublicVisibleActive());

        if (defaultStampPreset != null)
        {
            scanSetting.StampId = defaultStampPreset.Id;
            this.RegisterPreset(defaultStampPreset);
        }

        scanSetting.TopLabel = string.Empty;
        scanSetting.ScanSize.Width = 792.7;
        scanSetting.ScanSize.Height = 1189.0;

        scanSetting.RecipientEmail = string.Empty;
        scanSetting.FileName = "scan###";
        scanSetting.FileDestinationFolder = $"<{LantavoKnownFolder.UserHomeFolder}>";
        scanSetting.DoMultipage = false;
        scanSetting.DoIncrementFileName = false;
        scanSetting.ScanStatus = LantavoProcessingStatuses.None;
        scanSetting.OutputResolution = 300;
        // This is only a starting value. For mono scans it is replaced below by the quality
        // preset's black-and-white-or-gray mode when such a preset exists.
        scanSetting.ColorMode = isColor ? LantavoColorMode.Full : LantavoColorMode.Bitonal;

        // Only presets enabled for the requested colour class are considered: ColorActive for
        // colour, BlackAndWhiteOrGrayActive for mono. Among those, the one with the Standard icon
        // key is preferred, and otherwise the first is taken.
        var defaultScanQualityPreset =
            _scanQualityPresetProvider?.ActiveListEntries.Where(
                x => x.IsPublicVisibleActive() && (isColor ? x.ColorActive : x.BlackAndWhiteOrGrayActive)).FirstOrDefault(x => x.IconKey == LantavoScanQualityPresetIconKey.Standard)
                          ?? _scanQualityPresetProvider?.ActiveListEntries.Where(
                              x => x.IsPublicVisibleActive() && (isColor ? x.ColorActive : x.BlackAndWhiteOrGrayActive)).FirstOrDefault();

        if (defaultScanQualityPreset != null)
        {
            defaultScanQualityPreset.ApplySettingTo(scanSetting);

            // Read after ApplySettingTo, so the preset's own mono mode decides between bitonal and
            // gray.
            if (!isColor)
            {
                scanSetting.ColorMode = defaultScanQualityPreset.BlackAndWhiteOrGrayMode;
            }

            this.RegisterPreset(defaultScanQualityPreset);
        }

        // The first active PDF preset whose colour depths include 24 bit for colour scans, or 1
        // bit for mono scans. Unlike the other presets here, it is not filtered by public
        // visibility.
        var defaultFilePlacementPreset = _outputFileTypeProvider?.ActiveListEntries.FirstOrDefault(
                        x => x.IconKey == LantavoOutputFileTypeIconKey.Pdf && x.Setting.ColorDepths.HasFlag(isColor ? LantavoColorDepths.Bits24 : LantavoColorDepths.Bits1));

        if (defaultFilePlacementPreset != null)
        {
            scanSetting.FileFormatOutputSetting.UpdateFrom(defaultFilePlacementPreset.Setting);
            this.RegisterPreset(defaultFilePlacementPreset);
        }

        return scanSetting;
    }

    /// <summary>
    /// Runs on a change of the located printer. It finds the defaults that have any job area
    /// pointing at something other than the current host printer. With a printer present, it
    /// retargets those areas and drops any template that fails. Without a printer, it drops all of
    /// them.
    /// </summary>
    private void ValidateDefaultTemplates()
    {
        // The upgradeable read lock allows the scan without blocking readers. It can then move to
        // the write lock without another writer changing the list in between.
        _defaultTemplatesLock.EnterUpgradeableReadLock();
        try
        {
            // When no host printer exists, the id comparison is against null, so every template
            // with at least one job area is selected.
            var templates = _defaultTemplates.Where(x => x.JobItem.AllJobAreas().Any(a => _targetManager.HostPrinter?.Id != a.TargetId)).ToList();

            if (templates.Any())
            {
                // Entered while the upgradeable read lock is still held. The write lock is
                // released in the inner finally block, before the upgradeable lock.
                _defaultTemplatesLock.EnterWriteLock();
                try
                {
                    if (_targetManager.HostPrinter != null)
                    {
                        foreach (var x in templates)
                        {
                            var isColor = x.JobItem.JobType.HasAny(LantavoJobTypes.ScanColor | LantavoJobTypes.CopyColor | LantavoJobTypes.PrintColor);

                            foreach (var j in x.JobItem.AllJobAreas())
                            {
                                try
                                {
                                    LantavoJobItemHelper.ApplyDefaultTargetToJobArea(
                                        _targetManager,
                                        _mediaProvider,
                                        j, 
                                        j.PrintModeIdentifier.TagId, 
                                        isColor);
                                }
                                catch (InvalidOperationException)
                                {
                                    // Removes the template from the list. The outer loop runs over
                                    // the separate templates list, so removing the current
                                    // template here does not affect that enumeration.
                                    _defaultTemplates.Remove(x);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var x in templates)
                        {
                            _defaultTemplates.Remove(x);
                        }
                    }
                }

                finally
                {
                    _defaultTemplatesLock.ExitWriteLock();
                }

                // The created flag follows whether any default remains, so an emptied list is
                // built again on the next lookup.
                _defaultTemplatesCreated = _defaultTemplates.Any();
            }
        }

        finally
        {
            _defaultTemplatesLock.ExitUpgradeableReadLock();
        }
    }

    /// <summary>
    /// Callback that storage receives in Initialize. For each job area it turns an unset colour
    /// mode into Auto and points the area at the current host printer. Without a printer, only the
    /// colour mode is fixed.
    /// </summary>
    private void FixupTemplate(LantavoJobTemplate template)
    {
        var locatedPrinter = _targetManager?.HostPrinter;

        foreach (var jobArea in template.JobItem.AllJobAreas())
        {
            // default(LantavoColorMode) is treated as not set, so templates saved without a colour
            // mode open with Auto.
            if (jobArea.PrintQualitySetting.ColorMode == default(LantavoColorMode))
            {
                jobArea.PrintQualitySetting.ColorMode = LantavoColorMode.Auto;
            }

            if (locatedPrinter != null && locatedPrinter.Id != jobArea.TargetId)
            {
                jobArea.TargetId = locatedPrinter.Id;
            }
        }
    }

    /// <summary>
    /// Runs on a preset's thread whenever a tracked preset changes, so every exception is logged
    /// here rather than thrown into the preset's code.
    /// </summary>
    private void Preset_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            var refreshTemplatesRequired = false;

            switch (e.PropertyName)
            {
                case nameof(ILantavoListEntry.IsActive):
                case nameof(ILantavoListEntry.IsVisible):
                case nameof(ILantavoListEntry.IsPrivate):
                    // An activity, visibility or privacy change clears the defaults only when the
                    // preset is no longer public, visible and active. A preset that becomes
                    // available again leaves the current defaults in place.
                    refreshTemplatesRequired = !(sender as ILantavoListEntry).IsPublicVisibleActive();
                    break;
                case nameof(ILantavoListEntry.Order):
                    // when we order the list entries by changing the property we need to
                    // refresh our list of active default templates
                    refreshTemplatesRequired = true;
                    break;
            }

            if (refreshTemplatesRequired)
            {
                _defaultTemplatesLock.EnterWriteLock();
                try
                {
                    // Defaults are only cleared here, not rebuilt; the created flag is reset, so
                    // the next GetDefaultTemplate or GetTemplate call rebuilds them.
                    _defaultTemplates.Clear();
                    _defaultTemplatesCreated = false;
                }

                finally
                {
                    _defaultTemplatesLock.ExitWriteLock();
                }
            }
        }

        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Exceptions are logged and not rethrown, so a failure here does not propagate into the target
    /// manager that raised the event.
    /// </summary>
    private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
    {
        try
        {
            // A new or lost host printer may leave default job areas pointing at a printer that no
            // longer applies, so the defaults are retargeted or pruned.
            if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.LocatedPrinter))
            {
                this.ValidateDefaultTemplates();
            }

            if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.MediaInfo)
                && _targetManager.HostPrinter != null && e.TargetId == _targetManager.HostPrinter.Id)
            {
                // the media size for default job area targets may have changed when info array was refreshed
                this.UpdateMediaFormatForDefaultTemplates();
                this.UpdateMediaForDefaultTemplate();
            }
        }

        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Reapplies the printer target to the defaults whenever the media information changes. Errors
    /// are only logged.
    /// </summary>
    private void MediaManager_MediaInfosChanged(object sender, EventArgs e)
    {
        try
        {
            this.UpdateMediaForDefaultTemplate();
        }

        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }
}
