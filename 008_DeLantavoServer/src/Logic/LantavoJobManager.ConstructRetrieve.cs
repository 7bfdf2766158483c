#region Using Directives

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;
using De.Lantavo.Server.Logic;

#endregion

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    ///     Managing job infrastructure.
    /// </summary>
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region Public Methods - Construct

        /// <summary>
        ///     Constructs a new <see cref="LantavoJobItem" />.
        /// </summary>
        /// <remarks>
        ///     This is an asynchronous function, so return values will be sent by callback.
        /// </remarks>
        /// <param name="clientId">Id of the calling client.</param>
        /// <param name="customId">Custom id of the new <see cref="LantavoJobItem" />.</param>
        /// <param name="jobItemId">Existing client's <see cref="LantavoJobItem" />.</param>
        /// <param name="onlyNotPrintedItems">Specifies whether print job objects already printed should be removed or not.</param>
        /// <param name="getWorkingTemplate">Specifies whether the working template should be returned.</param>
        /// <param name="securityToken">Token for securely accessing the job item.</param>
        /// <param name="getLastJobTemplate">Specifies whether the last job template should be <see cref="LantavoJobTemplate"/> be used (true) or the default template</param>
        public void ConstructNewJobItemFromExisting(
            Guid clientId,
            Guid customId,
            long jobItemId,
            bool onlyNotPrintedItems,
            bool getWorkingTemplate,
            string securityToken,
            bool getLastJobTemplate)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }
            // The work runs on the thread pool and is not awaited; every result, including a wrong
            // token or a missing template, reaches the client only through the callback keyed by
            // clientId and customId.
            Task.Run(() =>
            {
                // A null result from storage is reported to the client as DoesNotExist.
                LantavoJobItem jobItem = CreateJobItemStructureFromExisting(jobItemId, onlyNotPrintedItems);
                if (jobItem == null)
                {
                    _callbackManager.Execute(
                        clientId, service =>
                        service.ServiceCallbackHandleJobItemResult(
                            LantavoJobItemResult.DoesNotExist, 
                            customId, 
                            null, 
                            Guid.Empty, 
                            null));
                    return;
                }
                // The token is compared only in Token mode; in every other secure printing mode
                // the supplied token is ignored, and a null token matches only a null stored
                // token.
                if (jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Token
                    && jobItem.SecurePrintingToken != securityToken)
                {
                    _callbackManager.Execute(
                        clientId, service =>
                        service.ServiceCallbackHandleJobItemResult(
                            LantavoJobItemResult.SecurityTokenWrong, 
                            customId, 
                            null, 
                            Guid.Empty, 
                            null));
                    return;
                }

                // Only job types carrying JobItemWithTagOrPassService get a callback; any other
                // type returns from the task without notifying the client, so the caller must not
                // wait on a reply in that case.
                if (jobItem.JobType.HasAny(LantavoJobTypes.JobItemWithTagOrPassService))
                {
                    LantavoJobTemplate template = null;

                    if (getLastJobTemplate)
                    {
                        // ArgumentException from the lookup means no usable last template for this
                        // client and job type, and it falls through to the default template below
                        // instead of failing the request.
                        try
                        {
                            template = _templateManager.GetLastJobTemplate(clientId, jobItem.JobType);                           
                        }
                        catch (ArgumentException)
                        {
                            template = null;
                        }
                    }

                    // Reached both when the last template was not requested and when its lookup
                    // failed or returned null.
                    if (template == null)
                    {
                        template = _templateManager.GetDefaultTemplate(jobItem.JobType);
                    }

                    if (template != null)
                    {
                        LantavoJobItem templateJob = null;
                        if (getWorkingTemplate)
                        {
                            // The mask is every job type bit except print, fax, mail and template;
                            // a job carrying any of the other bits counts as non-template, and its
                            // working template is built from the job itself.
                            LantavoJobTypes lantavoTemplates = ~(LantavoJobTypes.PrintJob | LantavoJobTypes.FaxJob | LantavoJobTypes.MailJob | LantavoJobTypes.JobTemplate);
                            // With none of those other bits set, the working template comes from
                            // the template alone and the job's content is not merged in.
                            if (jobItem.JobType.HasAny(lantavoTemplates))
                            {
                                template = _templateManager.ConstructWorkingTemplateFromJob(jobItem, template.Id);
                            }
                            else
                            {
                                template = _templateManager.ConstructWorkingTemplate(template.Id);
                            }
                            // templateJob stays null when getWorkingTemplate is false, so the
                            // client then gets only the template id.
                            templateJob = template.JobItem;
                        }

                        // template.Id here is the id of the working template when one was built,
                        // not necessarily that of the template found above.
                        _callbackManager.Execute(
                            clientId, service =>
                            service.ServiceCallbackHandleJobItemResult(
                                LantavoJobItemResult.Success, 
                                customId, 
                                jobItem, 
                                template.Id, 
                                templateJob));
                    }
                    else
                    {
                        // A missing template gets a callback of its own, so the client is never
                        // left without an answer in this branch.
                        _callbackManager.Execute(
                            clientId, service =>
                            service.ServiceCallbackHandleJobItemResult(
                                LantavoJobItemResult.TemplateMissing, 
                                customId, 
                                null, 
                                Guid.Empty, 
                                null));
                        LantavoTracer.TraceError(
                            "No template available for the given job type '{1}' (customID '{0}').", 
                            customId, 
                            jobItem.JobType);
                    }
                }
            }).WaitNot("LantavoJobManager.ConstructNewJobItemFromExisting");
        }

        /// <summary>
        ///     Constructs a new <see cref="LantavoJobFile" />.
        /// </summary>
        /// <param name="fileDetail">Contains level and paths of the file.</param>
        /// <param name="filePath">Server readable path where the file is located.</param>
        /// <param name="templateId">Id of the template to take the default values from.</param>
        /// <returns>Newly constructed <see cref="LantavoJobFile" />.</returns>
        public LantavoJobFile ConstructNewJobFile(LantavoFileDetail fileDetail, string filePath, Guid templateId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // GetTemplate may return null for an unknown id, and the method then returns null
            // instead of throwing.
            var jobTemplate = _templateManager.GetTemplate(templateId);
            if (jobTemplate != null)
            {
                // Defaults come from the first job file of the template; a template whose job has
                // no files makes First throw InvalidOperationException.
                return LantavoJobItemHelperStatic.CreateJobFileStructure(fileDetail, filePath, jobTemplate.JobItem.JobFiles.First());
            }
            return null;
        }

        /// <summary>
        ///     Constructs a new <see cref="LantavoJobPage" />.
        /// </summary>
        /// <param name="pageDetail">Contains page number of the page and file the page is located in.</param>
        /// <param name="templateId">Id of the template to take the default values from.</param>
        /// <returns>Newly constructed <see cref="LantavoJobPage" />.</returns>
        public LantavoJobPage ConstructNewJobPage(LantavoPageDetail pageDetail, Guid templateId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }
            if (pageDetail == null)
            {
                throw new ArgumentNullException("pageDetail");
            }

            var jobTemplate = _templateManager.GetTemplate(templateId);
            if (jobTemplate != null)
            {
                // Defaults come from the first page across all files of the template; a template
                // without pages makes First throw InvalidOperationException.
                return LantavoJobItemHelperStatic.CreateJobPageStructure(pageDetail, jobTemplate.JobItem.AllJobPages().First());
            }
            return null;
        }

        /// <summary>
        /// Returns null when no job with the given id is stored; otherwise a fresh structure based
        /// on the stored job, with statuses reset for reprocessing.
        /// </summary>
        private LantavoJobItem CreateJobItemStructureFromExisting(long jobItemId, bool onlyNotPrintedItems)
        {
            LantavoJobItem newJobItem = null;
            LantavoJobItem oldJobItem = null;
            // Storage reads are serialized on _syncDatabaseAccess, and only the read itself is
            // held under the lock.
            lock (_syncDatabaseAccess)
            {
                try
                {
                    oldJobItem = LantavoJobStorage.RetrieveJobItemById(jobItemId);
                }
                catch (InvalidOperationException ex)
                {
                    // Storage failures are wrapped so callers deal with one storage exception
                    // type.
                    throw new LantavoStorageException(ex);
                }
            }

            if (oldJobItem != null)
            {
                newJobItem = LantavoJobItemHelperStatic.CreateJobItemStructureFromExisting(oldJobItem, onlyNotPrintedItems);
                // When only unprinted items are kept, objects that did not time out go back to
                // Undefined and timed-out ones are marked Canceled, so they are not printed again.
                if (onlyNotPrintedItems)
                {
                    newJobItem.SetStatuses(LantavoProcessingStatuses.Undefined, o => o.HasNo(LantavoProcessingStatuses.Timeout));
                    newJobItem.SetStatuses(LantavoProcessingStatuses.Canceled, o => o.HasAll(LantavoProcessingStatuses.Timeout));
                }
                else
                {
                    // Keeping every item resets all but the completed objects, so completed output
                    // keeps its Complete status.
                    newJobItem.SetStatuses(LantavoProcessingStatuses.Undefined, o => o.HasNo(LantavoProcessingStatuses.Complete));
                }
                newJobItem.JobCreatorType = oldJobItem.JobCreatorType;
                // The ReadersCard bit is cleared on the copy while every other job type bit is
                // kept.
                newJobItem.JobType &= ~LantavoJobTypes.ReadersCard;
            }
            return newJobItem;
        }

        #endregion

        #region Public Methods - Structure Validation

        /// <summary>
        ///     Validates the structure of a <see cref="LantavoJobPage" />.
        /// </summary>
        /// <param name="jobPage">The <see cref="LantavoJobPage" /> containing the structure.</param>
        /// <returns>True if structure is valid, false otherwise.</returns>
        public bool IsValidStructure(LantavoJobPage jobPage)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }

            // A null page is invalid, because it yields a "JobPage is null." entry.
            return StructureInvalidities(jobPage).Count == 0;
        }

        /// <summary>
        ///     Collects all structure invalidities of a <see cref="LantavoJobPage" />.
        /// </summary>
        /// <param name="jobPage">The <see cref="LantavoJobPage" /> containing the structure.</param>
        /// <returns>Empty collection if no error occasionally, else report of those errors.</returns>
        public ICollection<string> StructureInvalidities(LantavoJobPage jobPage)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }

            // The checks go down the tree page, area, panel, object, and every message from every
            // level is collected instead of stopping at the first one.
            var result = new List<string>();
            if (jobPage == null)
            {
                result.Add("JobPage is null.");
            }
            else if (jobPage.JobAreas == null)
            {
                result.Add("JobPage.JobAreas is null.");
            }
            else
            {
                foreach (LantavoJobArea jobArea in jobPage.JobAreas)
                {
                    result.AddRange(StructureInvalidities(jobArea));
                }
            }
            return result;
        }

        /// <summary>
        ///     Collects all structure invalidities of a <see cref="LantavoJobArea" />.
        /// </summary>
        /// <param name="jobArea">The <see cref="LantavoJobArea" /> containing the structure.</param>
        /// <returns>Empty collection if no error occasionally, else report of those errors.</returns>
        public ICollection<string> StructureInvalidities(LantavoJobArea jobArea)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }

            var result = new List<string>();
            if (jobArea == null)
            {
                result.Add("JobArea is null.");
            }
            else if (jobArea.JobPanels == null)
            {
                result.Add("JobArea.JobPanels is null.");
            }
            else
            {
                foreach (LantavoJobPanel jobPanel in jobArea.JobPanels)
                {
                    result.AddRange(StructureInvalidities(jobPanel));
                }
            }
            return result;
        }

        /// <summary>
        ///     Collects all structure invalidities of a <see cref="LantavoJobPanel" />.
        /// </summary>
        /// <param name="jobPanel">The <see cref="LantavoJobPanel" /> containing the structure.</param>
        /// <returns>Empty collection if no error occasionally, else report of those errors.</returns>
        public ICollection<string> StructureInvalidities(LantavoJobPanel jobPanel)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }

            var result = new List<string>();
            if (jobPanel == null)
            {
                result.Add("JobPanel is null.");
            }
            else if (jobPanel.JobObjects == null)
            {
                result.Add("JobPanel.JobObjects is null.");
            }
            else
            {
                // Each panel needs exactly one job object per copy; for example, Copies = 3 with 2
                // objects adds one message, and the objects are still checked one by one.
                if (jobPanel.JobObjects.Count != jobPanel.Copies)
                {
                    result.Add("JobPanel.JobObjects.Count is different from number of copies.");
                }
                foreach (LantavoJobObject jobObject in jobPanel.JobObjects)
                {
                    result.AddRange(StructureInvalidities(jobObject));
                }
            }
            return result;
        }

        /// <summary>
        ///     Collects all structure invalidities of a <see cref="LantavoJobObject" />.
        /// </summary>
        /// <param name="jobObject">The <see cref="LantavoJobObject" /> containing the structure.</param>
        /// <returns>Empty collection if no error occasionally, else report of those errors.</returns>
        public ICollection<string> StructureInvalidities(LantavoJobObject jobObject)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }

            var result = new List<string>();
            // Only null is checked at object level; any non-null object counts as valid.
            if (jobObject == null)
            {
                result.Add("JobObject is null.");
            }
            return result;
        }
        #endregion

        #region Public Methods - Retrieve

        /// <summary>
        /// Fills in JobOwner and the accounting user SID. Without an authenticated user the SID
        /// becomes "-1" and an empty owner becomes "-".
        /// </summary>
        private void SetCurrentUserToJobItem(LantavoJobItem jobItem, LantavoSessionAuthenticationInfo authentication)
        {
            LantavoUser user = null;
            if (authentication != null)
            {
                user = authentication.User;
            }

            if (user == null)
            {
                if (String.IsNullOrEmpty(jobItem.JobOwner))
                {
                    jobItem.JobOwner = "-";
                }
                jobItem.AccountingSetting.UserSid = "-1";
            }
            else
            {
                // The display name replaces the owner when none is set, or when the user is not
                // the guest account; a guest keeps an owner already given, and the SID compare is
                // ordinal.
                if (String.IsNullOrEmpty(jobItem.JobOwner)
                    || !user.Sid.Equals(_userAccountingManager.UserSidGuest, StringComparison.Ordinal))
                {
                    // Assumes every authenticated user is a LantavoPasswordAccountingBase; any
                    // other user type throws InvalidCastException.
                    jobItem.JobOwner = ((LantavoPasswordAccountingBase)user).DisplayName;
                }

                jobItem.AccountingSetting.UserSid = user.Sid;
            }
            
            // Guarantees JobOwner is never null after this call.
            jobItem.JobOwner = jobItem.JobOwner ?? String.Empty;
        }

        /// <summary>
        /// Retrieves the job item identified by the given job id.
        /// </summary>
        /// <param name="jobId">The id of the job for which to retrieve the basic job data.</param>
        /// <returns>The basic job data identified by the given job id.</returns>
        public ILantavoBasicJobData GetBasicJobData(Int64 jobId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            LantavoJobItem jobItem;

            lock (_syncDatabaseAccess)
            {
                jobItem = LantavoJobStorage.RetrieveJobItemById(jobId);
            }

            // The job item may be null for an unknown id, and it is passed on to Create as is.
            return LantavoBasicJobData.Create(jobItem);
        }

        /// <summary>
        /// Retrieves the job item subset identified by the given job id.
        /// </summary>
        /// <param name="jobId">The id of the job for which to retrieve the job item subset.</param>
        /// <returns>The job item subset identified by the given job id.</returns>
        public LantavoJobItemSubset GetJobItemSubset(Int64 jobId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            LantavoJobItem jobItem;

            lock (_syncDatabaseAccess)
            {
                jobItem = LantavoJobStorage.RetrieveJobItemById(jobId);
            }

            if (jobItem != null)
            {
                // The subset is built from a freshly read job item, so waiting reasons are
                // adjusted on this copy only.
                return CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);
            }

            return null;
        }

        /// <summary>
        /// Retrieves the job item identified by the given job id.
        /// </summary>
        /// <param name="jobId">The id of the job for which to retrieve the job item.</param>
        /// <returns>The job item identified by the given job id.</returns>
        public LantavoJobItem GetJobItem(long jobId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            LantavoJobItem jobItem;

            lock (_syncDatabaseAccess)
            {
                jobItem = LantavoJobStorage.RetrieveJobItemById(jobId);
            }
            return jobItem;
        }

        /// <summary>
        ///     Opens a <see cref="LantavoJobItem" />.
        /// </summary>
        /// <remarks>
        ///     This is an asynchronous function, so return values will be sent by callback.
        /// </remarks>
        /// <param name="clientId">Id of the calling client.</param>
        /// <param name="customId">Custom ID of the callback information.</param>
        /// <param name="jobItemId">Id of the job to open.</param>
        /// <param name="getWorkingTemplate">Specifies whether the working template should be returned.</param>
        /// <param name="securityToken">Password for accessing the job item or null in case of user is using the correct user for printing.</param>
        public void OpenJobItem(Guid clientId, Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken)
        {
            LantavoJobItemResult result;

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            // Only one client may open a given job at a time. A second open of the same id returns
            // at once with an InternalError callback.
            if (!_openingClientIdByJobId.TryAdd(jobItemId, clientId))
            {
                result = LantavoJobItemResult.InternalError;
                _callbackManager.Execute(
                    clientId, service =>
                    service.ServiceCallbackHandleJobItemResult(result, customId, null, Guid.Empty, null));
                return;
            }

            Task.Run(() =>
            {
                LantavoJobItem jobItem;
                bool updated;
                // The updater runs against the stored job and marks it opened only when its
                // statuses allow it; updated reports whether that happened.
                UpdateStoredJobItem(jobItemId, OpenJobItemUpdater, out updated, out jobItem, null, true, false);
                // Nothing was stored under this id, so the open reservation is released and the
                // client gets DoesNotExist.
                if (jobItem == null)
                {
                    result = LantavoJobItemResult.DoesNotExist;
                    _openingClientIdByJobId.TryRemove(jobItemId, out _);
                }
                else if (!updated)
                {
                    // The stored statuses did not allow opening, so the job is stored as closed
                    // again and the reservation released.
                    result = LantavoJobItemResult.InternalError;
                    StoreClosedJobItem(jobItem);
                    _openingClientIdByJobId.TryRemove(jobItemId, out _);
                    jobItem = null;
                }
                else if (jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Token
                    && jobItem.SecurePrintingToken != securityToken)
                {
                    // A wrong token closes the job that was just marked opened and drops the
                    // reservation, so the job can be opened again later.
                    result = LantavoJobItemResult.SecurityTokenWrong;
                    StoreClosedJobItem(jobItem);
                    _openingClientIdByJobId.TryRemove(jobItemId, out _);
                    // Setting jobItem to null makes the code below send an empty template and no
                    // job item along with the failure result.
                    jobItem = null;
                }
                else
                {
                    // On success the reservation in _openingClientIdByJobId is kept; releasing it
                    // is left to the later close of the job.
                    result = LantavoJobItemResult.Success;
                }

                LantavoJobTemplate template;
                if (jobItem == null)
                {
                    // An empty placeholder template with Guid.Empty lets every failure result
                    // still reach the client through the same callback path.
                    template = new LantavoJobTemplate(null, Guid.Empty, LantavoTemplateType.JobItem);
                }
                else
                {
                    template = _templateManager.GetDefaultTemplate(jobItem.JobType);
                    if (template != null)
                    {
                        if (getWorkingTemplate)
                        {
                            // Get the corresponding template
                            template = _templateManager.ConstructWorkingTemplate(template.Id);
                        }
                    }
                }

                if (template != null)
                {
                    if (getWorkingTemplate)
                    {
                        _callbackManager.Execute(
                            clientId, service =>
                            service.ServiceCallbackHandleJobItemResult(
                                result, 
                                customId, 
                                jobItem, 
                                template.Id, 
                                template.JobItem));
                    }
                    else
                    {
                        _callbackManager.Execute(
                            clientId, service =>
                            service.ServiceCallbackHandleJobItemResult(result, customId, jobItem, template.Id, null));
                    }
                }
                else
                {
                    // With no default template for the job type the job is closed again, the
                    // reservation released and the client gets TemplateMissing.
                    LantavoTracer.TraceError("No template available for the given job type");
                    StoreClosedJobItem(jobItem);
                    _openingClientIdByJobId.TryRemove(jobItemId, out _);
                    _callbackManager.Execute(
                        clientId, service =>
                        service.ServiceCallbackHandleJobItemResult(
                            LantavoJobItemResult.TemplateMissing, 
                            customId, 
                            null, 
                            Guid.Empty, 
                            null));
                }
            }).WaitNot("LantavoJobManager.OpenJobItem");
        }

        private static bool OpenJobItemUpdater(LantavoJobItem jobItem)
        {
            LantavoProcessingStatuses statuses = jobItem.GetStatuses();
            // The job may be opened only if its statuses hold nothing beyond Complete, Stored and
            // Waiting.
            if (statuses.HasOnly(LantavoProcessingStatuses.Complete | LantavoProcessingStatuses.Stored | LantavoProcessingStatuses.Waiting))
            {
                jobItem.SetStatusesOpenedFromForOpen();
                return true;
            }
            return false;
        }

        #endregion Public Methods - Retrieve

        #region Public Methods - Query

        /// <summary>
        /// Retrieves the currently stored job history items.
        /// </summary>
        /// <returns>The currently stored job history items.</returns>
        public IEnumerable<LantavoJobItemSubset> RetrieveAllFinishedJobs()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            // The history queue is copied under its own lock, so callers get a snapshot that later
            // queue changes do not affect.
            lock (_syncJobHistoryQueue)
            {
                List<LantavoJobItemSubset> result = _jobHistoryQueue.Select(x => x.JobItemSubset).ToList();
                // The list is reversed from queue order, so the item added last comes first.
                result.Reverse();
                return result;
            }
        }

        /// <summary>
        ///     Retrieves a <see cref="LantavoFileDetail" /> from persistent storage.
        /// </summary>
        /// <remarks>
        ///     This method does no Path.GetFullPath, since no path is requested by this method.
        /// </remarks>
        /// <param name="fileFingerprint">Id of the <see cref="LantavoFileDetail" />.</param>
        /// <returns>
        ///     <see cref="LantavoFileDetail" /> or null if not existing.
        /// </returns>
        public LantavoFileDetail RetrieveFileDetailByFingerprint(String fileFingerprint)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            lock (_syncDatabaseAccess)
            {
                // In offline mode nothing is read from storage; only the last detail passed to
                // StoreFileDetail can be found, and any other fingerprint returns null.
                if (LantavoNewToolsPortable.IsOffline(_serverType))
                {
                    return _lastStoredFileDetail?.FileFingerprint == fileFingerprint ? _lastStoredFileDetail : null;
                }
                return LantavoJobStorage.RetrieveFileDetailByFileFingerprint(fileFingerprint);
            }
        }

        /// <summary>
        /// Converts the given file fingerprints to the corresponding full path names of their file pool files.
        /// </summary>
        /// <param name="fileFingerprints">The file fingerprints to convert.</param>
        /// <param name="ignoreUnavailable">
        /// Specifies whether or not unavailable file paths should be ignored (and not mapped to <c>null</c>).
        /// </param>
        /// <returns>
        /// A mapping from the given file fingerprints to the corresponding full path names of their file pool files.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        /// This instance has been disposed.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// This instance has not been initialized.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The given paramater <paramref name="fileFingerprints"/> is <c>null</c>.
        /// </exception>
        public Dictionary<string, string> GetFilePoolFilePathsByFingerprints(
            IEnumerable<string> fileFingerprints,
            bool ignoreUnavailable)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }

            if (fileFingerprints == null)
            {
                throw new ArgumentNullException("fileFingerprints");
            }

            Dictionary<string, string> filePaths;
            lock (_syncDatabaseAccess)
            {
                IEnumerable<LantavoFileDetail> fileDetails = LantavoJobStorage.RetrieveFileDetailsByFileFingerprints(fileFingerprints);
                // ToDictionary throws ArgumentException if storage returns two details with the
                // same fingerprint.
                filePaths = fileDetails.ToDictionary(fd => fd.FileFingerprint, fd => fd.FilePoolFileName);
            }

            if (!ignoreUnavailable)
            {
                // Requested fingerprints with no stored detail are added with a null path;
                // Distinct keeps repeated input fingerprints from breaking ToDictionary. For
                // example, input {a, b, b} with only a stored gives {a: path, b: null}.
                Dictionary<string, string> nullFileNames = fileFingerprints.Where(h => !filePaths.ContainsKey(h)).Distinct().ToDictionary(h => h, h => null as string);
                filePaths = filePaths.Concat(nullFileNames).ToDictionary(kv => kv.Key, kv => kv.Value);
            }

            return filePaths;
        }
        #endregion

        #region Public Methods - Store

        /// <summary>
        ///     Stores a <see cref="LantavoFileDetail" />.
        /// </summary>
        /// <param name="fileDetail">The detail of the file.</param>
        public void StoreFileDetail(LantavoFileDetail fileDetail)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized, 
                        GetType().FullName));
            }
            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }

            lock (_syncDatabaseAccess)
            {
                try
                {
                    // Offline mode keeps only the most recent detail in memory, replacing the
                    // previous one, and writes nothing to storage.
                    if (LantavoNewToolsPortable.IsOffline(_serverType))
                    {
                        _lastStoredFileDetail = fileDetail;
                        return;
                    }
                    LantavoJobStorage.StoreFileDetail(fileDetail);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LantavoStorageException(ex);
                }
                catch (UpdateException ex)
                {
                    throw new LantavoStorageException(ex);
                }
            }
        }

        /// <summary>
        ///     Stores a submitted <see cref="LantavoJobItem" />.
        /// </summary>
        /// <remarks>
        ///     This method finishes the given <see cref="LantavoJobItem" />.
        /// </remarks>
        /// <param name="jobItem">The item containing all information about a job.</param>
        /// <param name="submissionMode">Specifies the way the user wants the job to be processed.</param>
        /// <param name="authentication">The authentication information used for storing the <see cref="LantavoJobItem" />.</param>
        public void StoreSubmittedJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, LantavoSessionAuthenticationInfo authentication)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoCommonResource.SingletonNotInitialized,
                        GetType().FullName));
            }
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }
            if (authentication == null)
            {
                throw new ArgumentNullException("authentication");
            }
            // The write-only mode is refused while secure file shredding is on in the history
            // queue settings.
            if (submissionMode == LantavoSubmissionMode.WriteOnly
                && _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
            {
                throw new InvalidOperationException("Submission mode 'Store' not allowed while secure file shredding is active");
            }

            DoStoreSubmittedJobItem(jobItem, submissionMode, authentication);
        }
        #endregion
    }
}
