/*
 * Builds the client-facing subset of a job and sets per-object waiting reasons from each target's
 * printer state and from the job's secure-printing mode and user authentication. It also estimates
 * printing time when the job goes to the host printer. User authentication is checked against the
 * authentications of the single connected touch client: true clears the authentication flags,
 * false marks missing authentication, and null marks that no result is available. The two bulk
 * methods re-check every pending job under the pending-jobs lock. They raise change notifications
 * only when at least one object's flags actually changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region Private methods

        /// <summary>
        /// Creates the job item subset based on the job item.
        /// </summary>
        /// <param name="jobItem">The job item to be converted to job item subset.</param>
        /// <returns>An instance of <see cref="LantavoJobItemSubset"/> containing the subset acceptable to client.</returns>
        private LantavoJobItemSubset CreateJobItemSubsetAndAdjustWaitingReasons(LantavoJobItem jobItem)
        {
            // Waiting reasons are set on the new subset; printing time is computed from the
            // original job item, which keeps the full page, area and panel model.
            var _jobItemSubset = new LantavoJobItemSubset(jobItem);

            AdjustWaitingReasons(_jobItemSubset);

            _jobItemSubset.PrintingTime = CalculatePrintingTime(jobItem);

            return _jobItemSubset;
        }

        /// <summary>
        /// Returns zero unless the job's first job area targets the host printer. Any exception is
        /// traced and also yields zero; for example, an item with no job areas throws on First.
        /// </summary>
        private TimeSpan CalculatePrintingTime(LantavoJobItem jobItem)
        {
            var printingTime = TimeSpan.Zero;

            try
            {
                var _hostPrinterSetting = _serverSetting.SystemSetting.HostPrinterSetting;
                var _jobAreas = jobItem.JobPages.SelectMany(jp => jp.JobAreas);
                var _hostPrinter = _targetManager.HostPrinter;

                // Only the target of the first job area is compared with the host printer; the
                // other areas are not checked.
                if (_hostPrinter != null && _hostPrinter.Id == _jobAreas.First().TargetId)
                {
                    // Panels that are not printable under the host printer setting contribute no
                    // print objects and so no time.
                    var _jobPanels = _jobAreas.SelectMany(ja => ja.JobPanels).Where(jq => jq.IsPrintable(_hostPrinterSetting));
                    var _printObjects = new List<LantavoPrintObject>();

                    foreach (var _jobObject in _jobPanels.SelectMany(jp => jp.JobObjects))
                    {
                        var _printObject = LantavoEngineJobManagerStatic.CreatePrintObject(_jobObject, _jobObject.JobPanel, _hostPrinter, _hostPrinterSetting);

                        // A print object is kept only when one was created and a media manager
                        // exists, so the count passed to CreatePrintSet below is the number
                        // actually kept.
                        if (_printObject != null && _mediaManager != null)
                        {
                            _printObject.MediaPrintModeVersionPath = _mediaManager.GetMediaPrintModeVersionPath(_jobObject);

                            _printObjects.Add(_printObject);
                        }
                    }

                    // The usable image length is the printer's maximum Y size, capped by the
                    // configured maximum only when that is positive. Example: printer 5000 and
                    // setting 3000 give 3000; setting 0 gives 5000.
                    var _maximumImageLength = _hostPrinter.MaximumSize.Y;
                    if (_serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength > 0.0)
                        _maximumImageLength = Math.Min(_maximumImageLength, _serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength);

                    // Print objects become print tasks split by the maximum image length; the
                    // tasks become a print set, and the host printer supplies that set's printing
                    // time.
                    printingTime = LantavoEngineJobManagerStatic.CreatePrintSet(LantavoEngineJobManagerStatic.CreatePrintTasks(_printObjects, jobItem, _maximumImageLength, _serverSetting.SystemSetting.WorkflowSetting), jobItem, _hostPrinter.Id, _printObjects.Count, _serverSetting.SystemSetting.WorkflowSetting).PrintingTime(_hostPrinter);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return printingTime;
        }

        /// <summary>
        /// First re-evaluates printer-related reasons once per distinct target, then adds
        /// secure-printing flags to every job object, printed ones included. The returned count
        /// covers only the per-target changes.
        /// </summary>
        private Int32 AdjustWaitingReasons(LantavoJobItemSubset jobItemSubset)
        {
            var _jobObjectChanged = 0;

            foreach (var _targetId in jobItemSubset.AllJobAreaSubsets().Select(x => x.TargetId).Distinct())
            {
                // A target that is not an installed printer gives null here; the overload then
                // matches areas by the raw target id.
                var _printer = _targetManager.GetTarget(_targetId) as LantavoInstalledPrinter;
                var _targetChangeType = LantavoTargetChangeTypes.CheckWaitingReasonForAllJob;

                _jobObjectChanged += AdjustWaitingReasons(jobItemSubset, _printer, _targetChangeType, _targetId);
            }

            var _jobObjects = jobItemSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets)))).ToList();

            // Null means the authentication state could not be determined, which is distinct from
            // false, meaning the user is not authenticated.
            bool? _userAuthenticationCheck;

            switch (jobItemSubset.SecurePrintingMode)
            {
                // Authentication is required only when user accounting enforces secured print;
                // otherwise this mode adds no flag.
                case LantavoSecurePrintingMode.DependsOnJobMode:

                    if (_userAccountingManager.EnforceSecuredPrint)
                    {
                        _userAuthenticationCheck = CheckUserAuthentication(jobItemSubset.UserSid, jobItemSubset.JobOwner);

                        if (_userAuthenticationCheck == false)
                            _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationInsecurePrint);
                        else if (_userAuthenticationCheck == null)
                            _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationResult);
                    }

                    break;

                case LantavoSecurePrintingMode.ForceSecurePrinting:

                    // Forced secure printing always waits for an explicit command, regardless of
                    // authentication.
                    _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.WaitingForSecurePrintCommand);

                    break;

                case LantavoSecurePrintingMode.ForceSecurePrintingWithUserAuthentication:

                    _userAuthenticationCheck = CheckUserAuthentication(jobItemSubset.UserSid, jobItemSubset.JobOwner);

                    // A true result adds nothing here; the flags are only ever added in this
                    // method, never cleared.
                    if (_userAuthenticationCheck == false)
                        _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationInsecurePrint);
                    else if (_userAuthenticationCheck == null)
                        _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationResult);

                    break;
            }

            // Raised on top of any per-target notification when at least one target had objects to
            // re-check.
            if (_jobObjectChanged > 0)
                OnPendingJobsWaitingReasonsChanged();

            return _jobObjectChanged;
        }

        /// <summary>
        /// Recomputes each unprinted object on the matching target through CheckWaitingReasons. The
        /// count is of objects examined, not of objects whose flags changed.
        /// </summary>
        private Int32 AdjustWaitingReasons(LantavoJobItemSubset jobItemSubset, LantavoInstalledPrinter printer, LantavoTargetChangeTypes changeType, Int64 targetId)
        {
            var printerId = printer?.Id ?? targetId;
            var _jobObjects = jobItemSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.Where(ja => ja.TargetId == printerId)
                                                                                                                                         .SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets.Where(jo => jo.Status != LantavoProcessingStatuses.Printed)))))
                                                                       .ToList();

            _jobObjects.ForEach(jo => jo.WaitingReason = jo.WaitingReason.CheckWaitingReasons(printer, changeType));

            if (_jobObjects.Count > 0)
                OnPendingJobsWaitingReasonsChanged();

            return _jobObjects.Count;
        }

        private void AdjustWaitingForUserAuthenticationForAllPendingJobs()
        {
            var _jobItemsCount = 0;

            lock (_syncPendingJobs)
            {
                // Because && binds tighter than ||, this selects forced-with-authentication jobs,
                // plus depends-on-job-mode jobs only while secured print is enforced. The query is
                // lazy and is enumerated inside the lock.
                var _jobItemSubsets = _pendingJobs.Where(x => x.SecurePrintingMode == LantavoSecurePrintingMode.ForceSecurePrintingWithUserAuthentication || x.SecurePrintingMode == LantavoSecurePrintingMode.DependsOnJobMode && _userAccountingManager.EnforceSecuredPrint);

                foreach (var _jobItemSubset in _jobItemSubsets)
                {
                    var _jobObjects = _jobItemSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets)))).ToList();
                    var _userAuthenticationCheck = CheckUserAuthentication(_jobItemSubset.UserSid, _jobItemSubset.JobOwner);

                    // Each branch counts only the objects whose flag actually flips before
                    // flipping it. Example: for three objects, two of which carry
                    // NoUserAuthenticationResult, a false result counts 3 for setting
                    // InsecurePrint (none had it) plus 2 for clearing Result, giving 5.
                    if (_userAuthenticationCheck == true)
                    {
                        _jobItemsCount += _jobObjects.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationInsecurePrint));
                        _jobObjects.ForEach(jo => jo.WaitingReason &= ~LantavoWaitingReasons.NoUserAuthenticationInsecurePrint);

                        _jobItemsCount += _jobObjects.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationResult));
                        _jobObjects.ForEach(jo => jo.WaitingReason &= ~LantavoWaitingReasons.NoUserAuthenticationResult);
                    }
                    else if (_userAuthenticationCheck == false)
                    {
                        _jobItemsCount += _jobObjects.Count(jo => !jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationInsecurePrint));
                        _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationInsecurePrint);

                        _jobItemsCount += _jobObjects.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationResult));
                        _jobObjects.ForEach(jo => jo.WaitingReason &= ~LantavoWaitingReasons.NoUserAuthenticationResult);
                    }
                    else
                    {
                        _jobItemsCount += _jobObjects.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationInsecurePrint));
                        _jobObjects.ForEach(jo => jo.WaitingReason &= ~LantavoWaitingReasons.NoUserAuthenticationInsecurePrint);

                        _jobItemsCount += _jobObjects.Count(jo => !jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationResult));
                        _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationResult);
                    }
                }
            }

            // The notifications are raised after the lock is released, and only if some flag
            // changed.
            if (_jobItemsCount > 0)
            {
                InformPendingJobsChange();
                OnPendingJobsQueueStatusChanged();
                OnPendingJobsWaitingReasonsChanged();
            }
        }

        /// <summary>
        /// The guest SID or "-1" marks an unauthenticated sender. Such a sender is looked up by
        /// display name only when the static setting allows it; otherwise the result is null. Any
        /// other SID is matched directly.
        /// </summary>
        private bool? CheckUserAuthentication(string userSid, string userName)
        {
            bool? _allowSecurePrinting;

            if (userSid == "-1" || userSid == _userAccountingManager.UserSidGuest)
            {
                if (_serverSetting.SystemSettingStatic.SetSecurePrintingModeToRequireUserForUnauthenticatedUser)
                    _allowSecurePrinting = CheckTouchUserAuthenticationByName(userName);
                else
                    _allowSecurePrinting = null;
            }
            else
                _allowSecurePrinting = CheckTouchUserAuthenticationBySid(userSid);

            return _allowSecurePrinting;
        }

        private bool CheckTouchUserAuthenticationBySid(string userSid)
        {
            bool _result;

            try
            {
                // SingleOrDefault gives null when no touch client is connected, and throws
                // InvalidOperationException when there are several; both cases give false.
                var _touchClient = _sessionManager.GetClientsByType(LantavoClientTypes.Touch).SingleOrDefault();

                if (_touchClient != null)
                    _result = _touchClient.Authentications.Any(x => x.User != null && x.User.Sid == userSid);
                else
                    _result = false;
            }
            catch (System.InvalidOperationException)
            {
                LantavoTracer.TraceError("More than one touch client connected");
                _result = false;
            }

            LantavoTracer.TraceInfo($"Find '{userSid}': {_result}");

            return _result;
        }

        private bool CheckTouchUserAuthenticationByName(string userName)
        {
            bool _result;

            try
            {
                var _touchClient = _sessionManager.GetClientsByType(LantavoClientTypes.Touch).SingleOrDefault();

                if (_touchClient != null)
                    _result = _touchClient.Authentications.Any(x => x.User != null && x.User.DisplayName.Equals(userName, StringComparison.OrdinalIgnoreCase));
                else
                    _result = false;
            }
            catch (System.InvalidOperationException)
            {
                LantavoTracer.TraceError("More than one touch client connected");
                _result = false;
            }

            LantavoTracer.TraceInfo($"Find '{userName}': {_result}");

            return _result;
        }

        /// <summary>
        /// Handles a change of the enforce-secured-print option and touches only
        /// depends-on-job-mode jobs. When enforced, every object is marked as having no
        /// authentication result yet. Otherwise both authentication flags are cleared. Counting
        /// follows the same changed-flags-only rule as above.
        /// </summary>
        private void AdjustWaitingForInsecurePrintForAllPendingJobs()
        {
            var _jobItemsCount = 0;

            lock (_syncPendingJobs)
            {
                var _jobItemSubsets = _pendingJobs.Where(x => x.SecurePrintingMode == LantavoSecurePrintingMode.DependsOnJobMode);

                foreach (var _jobItemSubset in _jobItemSubsets)
                {
                    var _jobObjects = _jobItemSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets)))).ToList();

                    if (_userAccountingManager.EnforceSecuredPrint)
                    {
                        _jobItemsCount += _jobObjects.Count(jo => !jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationResult));
                        _jobObjects.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.NoUserAuthenticationResult);
                    }
                    else
                    {
                        _jobItemsCount += _jobObjects.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationInsecurePrint));
                        _jobObjects.ForEach(jo => jo.WaitingReason &= ~LantavoWaitingReasons.NoUserAuthenticationInsecurePrint);

                        _jobItemsCount += _jobObjects.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationResult));
                        _jobObjects.ForEach(jo => jo.WaitingReason &= ~LantavoWaitingReasons.NoUserAuthenticationResult);
                    }
                }
            }

            if (_jobItemsCount > 0)
            {
                InformPendingJobsChange();
                OnPendingJobsQueueStatusChanged();
                OnPendingJobsWaitingReasonsChanged();
            }
        }

        #endregion
    }
}
