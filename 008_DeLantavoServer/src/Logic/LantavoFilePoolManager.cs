/*
 * Keeps a file pool directory, taken from the server settings, and deletes any file in it that no
 * pending, finished or stored job refers to. The constructor subscribes to three queue-initialized
 * events of the job manager. Each handler sets its own flag and calls TryRemoveOrphanedFiles.
 * Cleanup runs only once all three flags are set, so it waits until every job queue has been
 * loaded. Initialize must be called once, and only once, before CombinePathWithFileName can be
 * used. Handlers trace and swallow any exception, so nothing is thrown back to the job manager.
 */
namespace De.Lantavo.Server.Logic
{
    using Common;
    using Common.Model;
    using Ninject;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    ///     LANTAVO file pool manager class.
    /// </summary>
    /// <seealso cref="ILantavoFilePoolManager" />
    public sealed class LantavoFilePoolManager : ILantavoFilePoolManager
    {
        #region Fields

        /// <summary>
        /// Set by Initialize. CombinePathWithFileName throws while it is false, and a second
        /// Initialize call throws once it is true.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Copied once from the settings at construction, so a later change to the setting object's
        /// FilePoolDirectory is not seen here.
        /// </summary>
        private readonly String _filePoolDirectoryPath;

        private readonly ILantavoJobManager _jobManager;

        private readonly LantavoServerSetting _serverSetting;

        /// <summary>
        /// Each flag is set by its matching job manager event handler and is never reset.
        /// TryRemoveOrphanedFiles needs all three before it deletes anything.
        /// </summary>
        private bool _historyQueueInitialized;
        private bool _storedQueueInitialized;
        private bool _pendingQueueInitialized;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoFilePoolManager" /> class.
        /// </summary>
        /// <param name="settingManager">LANTAVO settings manager</param>
        /// <param name="jobManager">LANTAVO job manager</param>
        [Inject]
        public LantavoFilePoolManager(ILantavoSettingManager settingManager, ILantavoJobManager jobManager)
        {
            // settingManager must be checked before it is dereferenced on the next line.
            // jobManager gets the same check through the throw expression below.
            if (settingManager == null) throw new ArgumentNullException("settingManager");
            this._serverSetting = settingManager.ServerSetting;

            this._filePoolDirectoryPath = settingManager.ServerSetting.FilePoolDirectory;

            this._jobManager = jobManager ?? throw new ArgumentNullException("jobManager");
            // Subscribing in the constructor means these events can arrive before Initialize is
            // called. The handlers and RemoveOrphanedFiles do not check _initialized.
            this._jobManager.PendingQueueInitialized += this.JobManager_PendingQueueInitialized;
            this._jobManager.HistoryQueueInitialized += this.JobManager_HistoryQueueInitialized;
            this._jobManager.StoredQueueInitialized += this.JobManager_StoredQueueInitialized;
            this._initialized = false;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Initializes this singleton.
        /// </summary>
        public void Initialize()
        {
            if (this._initialized)
            {
                throw new InvalidOperationException(
                    LantavoCommonResource.SingletonAlreadyInitialized.ExceptionFormat(this.GetType().FullName));
            }

            this._initialized = true;
        }

        /// <summary>
        ///     Combines the file pool directory path with the file name path.
        /// </summary>
        /// <param name="fileNamePath">The file name path.</param>
        /// <returns>The combined path.</returns>
        public String CombinePathWithFileName(String fileNamePath)
        {
            if (!this._initialized)
            {
                throw new InvalidOperationException(
                    LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }

            return LantavoNewTools.CombinePathWithFileName(this._filePoolDirectoryPath, fileNamePath);
        }

        /// <summary>
        /// Collects the FilePoolFileName of every file subset of pending, finished and stored jobs.
        /// It then deletes each entry of the pool directory that equals none of them, ignoring
        /// case. Example: with three directory entries, two of which match some job's
        /// FilePoolFileName, one file is deleted.
        /// </summary>
        public void RemoveOrphanedFiles()
        {
            var jobFileSubsets = new List<LantavoJobFileSubset>();
            jobFileSubsets.AddRange(this._jobManager.RetrievePendingJobs().SelectMany(x => x.JobFileSubsets));
            jobFileSubsets.AddRange(this._jobManager.RetrieveAllFinishedJobs().SelectMany(x => x.JobFileSubsets));
            jobFileSubsets.AddRange(this._jobManager.RetrieveStoredJobs().SelectMany(x => x.JobFileSubsets));
            // Distinct drops repeats where several subsets share one pool file. Each directory
            // entry is still compared against the whole list.
            var usedFiles = jobFileSubsets.Select(x => x.FilePoolFileName).Distinct().ToList();
            // Only files directly in the pool directory are listed, not those in subdirectories.
            // If the directory is missing, the exception reaches the calling event handler, which
            // traces it.
            var filePoolFiles = Directory.EnumerateFiles(this._filePoolDirectoryPath).ToList();
            var deleteFiles = filePoolFiles.Where(x =>
                                    !usedFiles.Any(y => string.Equals(x, y, StringComparison.OrdinalIgnoreCase))).ToList();

            LantavoTracer.TraceInfo("Deleting {0} orphaned files out of {1} files in pool", deleteFiles.Count, filePoolFiles.Count);
            foreach (string orphanedFile in deleteFiles)
            {
                try
                {
                    // Secure shredding or a normal delete is chosen by the history queue's
                    // SecureFileShredding setting. Only LantavoOperationFailedException is caught
                    // for each file, so one failed delete does not stop the rest. Any other
                    // exception ends the loop.
                    LantavoNewTools.SecureOrNormalDeleteFile(orphanedFile, this._serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                }
                catch (LantavoOperationFailedException ex)
                {
                    // Traces the inner exception when one exists, and otherwise the caught
                    // exception itself.
                    LantavoTracer.TraceExceptionMessageAndType(ex.InnerException ?? ex, "Error deleting file {0}", orphanedFile);
                }
            }
        }

        /// <summary>
        /// Until all three queues have reported, the job lists would be incomplete, and files of
        /// jobs not yet loaded would look orphaned and be deleted.
        /// </summary>
        private void TryRemoveOrphanedFiles()
        {
            if (this._storedQueueInitialized && this._historyQueueInitialized && this._pendingQueueInitialized)
                this.RemoveOrphanedFiles();
        }

        /// <summary>
        /// Each of the three handlers catches every exception, so a failure during cleanup is
        /// traced rather than thrown into the job manager's event raising.
        /// </summary>
        private void JobManager_HistoryQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                this._historyQueueInitialized = true;
                this.TryRemoveOrphanedFiles();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_PendingQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                this._pendingQueueInitialized = true;
                this.TryRemoveOrphanedFiles();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobManager_StoredQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                this._storedQueueInitialized = true;
                this.TryRemoveOrphanedFiles();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
