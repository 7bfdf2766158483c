/*
 * Forwards each client call of the service contract to one of the managers passed into the
 * constructor and turns that manager's outcome into a reply the client can use. Most calls follow
 * the same steps. First, a gate on the server type, read once at construction, drops the call on
 * an offline server or on an offline server without print. Next, calls that need the caller's
 * identity look up its session from the WCF operation context, and job submission and status
 * changes also need an authentication entry of that session. Finally, the manager is called inside
 * a catch that traces failures and returns a neutral value such as null, false, zero, an empty
 * collection or per-entry failure tuples. Most asynchronous add/update and save calls run on the
 * thread pool and are raced against a 45-second timer that yields an empty result when the work is
 * slower, while several other calls start a task and return before the manager has finished.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Helpers;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Common.SystemTool;
    using De.Lantavo.Printer;
    using De.Lantavo.Server.Logic;
    using Model_NG = Common.Model;

    /// <summary>
    /// Public Service* methods are the per-request entry points of ILantavoService. The constructor
    /// is protected, so only a derived class can create an instance, and that class may replace the
    /// two virtual authentication calls. Nearly every method wraps its work in a try/catch that
    /// traces the exception and returns a fallback, so a manager failure usually reaches the client
    /// as a plain value and not as a fault. ServiceGetCurrentNetworkSetting, for one, has no catch
    /// at all.
    /// </summary>
    public class LantavoServerCoreBase : ILantavoService
    {
        /// <summary>
        /// Interaction categories that ServiceInitiateFileInteraction accepts even on an offline
        /// server without print; for any other category that server type drops the call. The array
        /// is built once in the constructor and only read afterwards.
        /// </summary>
        private readonly LantavoInteractionCategory[] _OfflineInteractionCategories;
        /// <summary>
        /// True for every server type that IsOffline reports as offline. NotIsOfflineServer tests
        /// it and then skips printer-idle, notification, license, custom mailbox upload and scan
        /// accounting calls.
        /// </summary>
        private readonly bool _serverTypeIsOffline;
        /// <summary>
        /// True only for server types that IsOfflineWithoutPrint reports. Most job, printer, media,
        /// preview, mailbox, power, update and accounting-tier calls are gated on it through
        /// NotIsOfflineServerWithoutPrint, and ServiceCancelFileSizeDetections reads it directly.
        /// </summary>
        private readonly bool _serverTypeIsOfflineWithoutPrint;
        private readonly ILantavoSessionManager _sessionManager;
        private readonly ILantavoSettingManager _settingManager;
        private readonly ILantavoPresetManager<LantavoScanQualityPreset> _scanQualityPresetManager;
        private readonly ILantavoStampPresetManager _stampPresetManager;
        private readonly ILantavoStampImageManager _stampImageManager;
        private readonly ILantavoImagePresetManager _imagePresetManager;
        private readonly ILantavoPresetManager<LantavoFontEntry> _fontPresetManager;
        private readonly ILantavoPageSizeManager _pageSizeManager;
        private readonly ILantavoTemplateManager _templateManager;
        private readonly ILantavoMailboxManager _mailboxManager;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoFileRoutingManager _fileRoutingManager;
        private readonly ILantavoFileTransferManager _fileTransferManager;
        private readonly ILantavoFileDetailManagerOffline _fileDetailManagerOffline;
        private readonly ILantavoFileDetailManager _fileDetailManager;
        private readonly ILantavoPrintServiceManager _printServiceManager;
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoMediaManager _mediaManager;
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoTagManager _tagManager;
        private readonly ILantavoEngineJobManager _engineJobManager;
        private readonly ILantavoPreviewManager _previewManager;
        private readonly ILantavoGraphicsEngineManager _graphicsEngineManager;
        private readonly ILantavoPresetManager<LantavoPrintQualityPreset> _printQualityPresetManager;
        private readonly ILantavoPresetManager<LantavoColorProfile> _colorProfileManager;
        private readonly ILantavoPresetManager<LantavoFoldingPreset> _foldingPresetManager;
        private readonly ILantavoPresetManager<LantavoScalingPlacementPreset> _scalingPlacementPresetManager;
        private readonly ILantavoPresetManager<LantavoHpglPreset> _hpglPresetManager;
        private readonly ILantavoPresetManager<LantavoPsPreset> _postscriptPresetManager;
        private readonly ILantavoPresetManager<LantavoHotFolderPreset> _hotfolderPresetManager;
        private readonly ILantavoPresetManager<LantavoEmailPrintPreset> _emailPrintPresetManager;
        private readonly ILantavoPresetManager<LantavoFileFormatOutputPreset> _fileFormatOutputPresetManager;
        private readonly ILantavoPresetManager<LantavoTechnicalLabelPreset> _technicalLabelPresetManager;
        private readonly ILantavoNotificationManager _notificationManager;
        private readonly ILantavoSoftwareUpdateManager _softwareUpdateManager;
        private readonly ILantavoScannerManager _scannerManager;
        private readonly ILantavoPowerSaveManager _powerSaveManager;
        private readonly ILantavoLogFileManager _logFileManager;
        private readonly ILantavoAccountingLogManager _accountingLogManager;
        /// <summary>
        /// Handed to every job file in ServiceScanAccounting through SetProvidersRecursively before
        /// accounting runs; no other method here reads it.
        /// </summary>
        private readonly ILantavoProviders _providers;
        /// <summary>
        /// Upper bound used by CreateTaskWithTimeout. When the wrapped work has not finished after
        /// this many milliseconds, the caller receives an empty sequence, while the work keeps
        /// running on its own task and its result is discarded.
        /// </summary>
        private const int MAX_TIMEOUT_MILLISECONDS = 45000; // 45 seconds

        /// <summary>
        /// User Accounting Manager.
        /// </summary>
        protected ILantavoUserAccountingManager UserAccountingManager { get; }

        /// <summary>
        /// Takes the server's managers (created and initialized by the server's start) for the operations of one session.
        /// </summary>
        protected LantavoServerCoreBase(
            ILantavoProviders providers,
            ILantavoSessionManager sessionManager,
            ILantavoSettingManager settingManager,
            ILantavoPresetManager<LantavoScanQualityPreset> scanQualityPresetManager,
            ILantavoStampPresetManager stampPresetManager,
            ILantavoStampImageManager stampImageManager,
            ILantavoImagePresetManager imagePresetManager,
            ILantavoPresetManager<LantavoFontEntry> fontPresetManager,
            ILantavoPageSizeManager pageSizeManager,
            ILantavoTemplateManager templateManager,
            ILantavoMailboxManager mailboxManager,
            ILantavoJobManager jobManager,
            ILantavoFileRoutingManager fileRoutingManager,
            ILantavoFileTransferManager fileTransferManager,
            ILantavoFileDetailManagerOffline fileDetailManagerOffline,
            ILantavoFileDetailManager fileDetailManager,
            ILantavoPrintServiceManager printServiceManager,
            ILantavoTargetManager targetManager,
            ILantavoMediaManager mediaManager,
            ILantavoLicenseManager licenseManager,
            ILantavoTagManager tagManager,
            ILantavoEngineJobManager engineJobManager,
            ILantavoPreviewManager previewManager,
            ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager,
            ILantavoPresetManager<LantavoFoldingPreset> foldingPresetManager,
            ILantavoPresetManager<LantavoColorProfile> colorProfileManager,
            ILantavoPresetManager<LantavoScalingPlacementPreset> scalingPlacementPresetManager,
            ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager,
            ILantavoPresetManager<LantavoPsPreset> postscriptPresetManager,
            ILantavoNotificationManager notificationManager,
            ILantavoSoftwareUpdateManager softwareUpdateManager,
            ILantavoScannerManager scannerManager,
            ILantavoUserAccountingManager userAccountingManager,
            ILantavoPresetManager<LantavoHotFolderPreset> hotFolderPresetManager,
            ILantavoPowerSaveManager powerSaveManager,
            ILantavoPresetManager<LantavoEmailPrintPreset> emailPrintPresetManager,
            ILantavoGraphicsEngineManager graphicsEngineManager,
            ILantavoLogFileManager logFileManager,
            ILantavoAccountingLogManager accountingLogManager,
            ILantavoPresetManager<LantavoFileFormatOutputPreset> fileFormatOutputPresetManager,
            ILantavoPresetManager<LantavoTechnicalLabelPreset> technicalLabelPresetManager)
        {
            // Each argument is stored as is, with no null check here. The print service manager is
            // the one reference that later code treats as optional: TraceSettings and
            // ServiceGetPrintServiceInfos test it for null, while the other managers are
            // dereferenced directly.
            _providers = providers;
            _sessionManager = sessionManager;
            _settingManager = settingManager;
            _scanQualityPresetManager = scanQualityPresetManager;
            _stampPresetManager = stampPresetManager;
            _stampImageManager = stampImageManager;
            _imagePresetManager = imagePresetManager;
            _fontPresetManager = fontPresetManager;
            _pageSizeManager = pageSizeManager;
            _templateManager = templateManager;
            _mailboxManager = mailboxManager;
            _jobManager = jobManager;
            _fileRoutingManager = fileRoutingManager;
            _fileTransferManager = fileTransferManager;
            _fileDetailManagerOffline = fileDetailManagerOffline;
            _fileDetailManager = fileDetailManager;
            _printServiceManager = printServiceManager;
            _targetManager = targetManager;
            _mediaManager = mediaManager;
            _licenseManager = licenseManager;
            _tagManager = tagManager;
            _engineJobManager = engineJobManager;
            _previewManager = previewManager;
            _printQualityPresetManager = printQualityPresetManager;
            _foldingPresetManager = foldingPresetManager;
            _colorProfileManager = colorProfileManager;
            _scalingPlacementPresetManager = scalingPlacementPresetManager;
            _hpglPresetManager = hpglPresetManager;
            _postscriptPresetManager = postscriptPresetManager;
            _notificationManager = notificationManager;
            _softwareUpdateManager = softwareUpdateManager;
            _scannerManager = scannerManager;
            // Unlike the other managers, this one goes into a protected property, which makes it
            // reachable from derived classes, for example from an override of
            // ServiceAuthenticateUserAsync.
            UserAccountingManager = userAccountingManager;
            _hotfolderPresetManager = hotFolderPresetManager;
            _powerSaveManager = powerSaveManager;
            _emailPrintPresetManager = emailPrintPresetManager;
            _graphicsEngineManager = graphicsEngineManager;
            _logFileManager = logFileManager;
            _accountingLogManager = accountingLogManager;
            _fileFormatOutputPresetManager = fileFormatOutputPresetManager;
            _technicalLabelPresetManager = technicalLabelPresetManager;
            // The server type is evaluated once, here. Both flags then stay fixed for the life of
            // the instance, so a later change of ServerType in the setting manager is not seen by
            // any gate in this class. A null settingManager fails at this line.
            _serverTypeIsOffline = settingManager.ServerType.IsOffline();
            _serverTypeIsOfflineWithoutPrint = settingManager.ServerType.IsOfflineWithoutPrint();
            // The four transfer categories listed here bypass the without-print gate in
            // ServiceInitiateFileInteraction. For example, a RequestImageTransfer still reaches
            // the routing manager on such a server, while a category missing from this list is
            // dropped with a debug trace.
            _OfflineInteractionCategories = new[]
            {
                LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection,
                LantavoInteractionCategory.RequestFileTransferWithExtendedClientFileSizeDetection,
                LantavoInteractionCategory.RequestImageTransfer,
                LantavoInteractionCategory.RequestFontTransfer
            };
            // Runs last because it reads the setting manager and the print service manager, which
            // must already be assigned above.
            TraceSettings();
        }

        /// <summary>
        /// Returns false and writes a debug trace naming the calling service method when the server
        /// is any offline type; callers wrap their work in this test and return their fallback
        /// otherwise. CallerMemberName fills callerMemberName, so a call from ServiceSetKeyCode
        /// traces "&gt; ServiceSetKeyCode is not processed within offline server."
        /// </summary>
        private bool NotIsOfflineServer([CallerMemberName] string callerMemberName = null)
        {
            if (_serverTypeIsOffline)
            {
                LantavoTracer.TraceDebug($"> {callerMemberName} is not processed within offline server.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same gate for the offline-without-print type. The manager argument is used only for its
        /// static type, read through typeof(TManager), to name the component in the trace. Because
        /// the fields are declared as interfaces, passing _jobManager traces ILantavoJobManager
        /// whatever the runtime class is, and a generic preset manager shows as
        /// ILantavoPresetManager`1 without its preset kind. additionalMessage is appended at the
        /// end, as ServiceInitiateFileInteraction does with the interaction category.
        /// </summary>
        private bool NotIsOfflineServerWithoutPrint<TManager>(TManager manager, string additionalMessage = null, [CallerMemberName] string callerMemberName = null)
        {
            if (_serverTypeIsOfflineWithoutPrint)
            {
                LantavoTracer.TraceDebug($"> {callerMemberName} is not processed by { typeof(TManager).Name } within offline server without print functionality. {additionalMessage}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves fileName against baseDirectory and returns the absolute path, throwing
        /// ArgumentException when the result lies outside that directory. Example: base
        /// C:\data\preview and name f1_0_256x128.png give C:\data\preview\f1_0_256x128.png. A name
        /// of ..\other.png normalizes to C:\data\other.png, which does not start with
        /// C:\data\preview\ and is rejected. An absolute fileName replaces the base in Path.Combine
        /// and passes only if it lies inside the base anyway.
        /// </summary>
        private static string CombinePathWithinDirectory(string baseDirectory, string fileName)
        {
            // A null or empty base falls back to the process's current directory through
            // Path.GetFullPath(".").
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator makes the prefix test below exact. Without it,
            // C:\data\preview would also be a prefix of C:\data\previewOld\x.png.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses . and .. segments, so the containment test sees the path that
            // will actually be opened.
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The comparison ignores letter case. Any path that does not begin with the
            // separator-terminated base, including one reached through .., triggers the exception.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"The file name '{fileName}' does not denote a file within '{basePath}'.", nameof(fileName));
            }

            return fullPath;
        }

        /// <summary>
        /// Writes a one-time block of settings and process figures to the info trace, called from
        /// the constructor. GC.GetTotalMemory(true) waits for a full collection before it measures.
        /// With no print service manager the last line reads "PrintService present: False, count =
        /// -1"; otherwise GetActivePrintServiceInfos is called twice, once for Any and once for
        /// Count.
        /// </summary>
        private void TraceSettings()
        {
            LantavoTracer.TraceInfo
                (
                    "******************************************",
                    "Server Settings",
                    "******************************************",
                    $"Session ID          : { DetermineCurrentSessionId() }",
                    $"Data source         : { _settingManager.ServerSetting.DataSource }",
                    $"Job DB path         : { _settingManager.ServerSetting.JobDatabaseName }",
                    $"Accounting DB path  : { _settingManager.ServerSetting.AccountingDatabaseName }",
                    $"Server directory    : { _settingManager.ServerDataDirectory }",
                    $"File pool directory : { _settingManager.ServerSetting.FilePoolDirectory }",
                    $"Working set         : { Environment.WorkingSet }",
                    $"Memory              : { GC.GetTotalMemory(true) }",
                    $"PrintService present: { _printServiceManager?.GetActivePrintServiceInfos().Any() ?? false }, count = { _printServiceManager?.GetActivePrintServiceInfos().Count() ?? -1 }",
                    "******************************************");
        }

        /// <summary>
        /// Reads the WCF session ID of the call being served on the current thread. It returns null
        /// when there is no operation context, as outside a service call, or when the channel
        /// reports no session ID. Each of the three outcomes writes its own debug trace.
        /// </summary>
        private static string DetermineCurrentSessionId()
        {
            var currentOperationContext = OperationContext.Current;
            // The null-conditional operator stops at a missing context, so result is null in that
            // case too and the first branch below reports it.
            var result = currentOperationContext?.Channel.SessionId;
            
            if (currentOperationContext is null)
            {
                LantavoTracer.TraceDebug("current OperationContext = null.");
            }
            else
            if (result is null)
            {
                LantavoTracer.TraceDebug("current OperationContext.Channel.SessionId = null.");
            }
            else
            {
                LantavoTracer.TraceDebug($"current OperationContext = {currentOperationContext} Channel={currentOperationContext.Channel} Host={currentOperationContext.Host} {result}");
            }
            
            return result;
        }

        /// <summary>
        /// Resolves the session of the calling client in two steps: the WCF session ID of the
        /// current call, then the session manager's entry for it. methodName is filled with the
        /// name of the service method that calls this helper and is passed on explicitly, so error
        /// traces name that method and not this one. additionalText, such as the authentication
        /// token in ServiceSubmitJobItem, is appended to the error trace.
        /// </summary>
        protected bool TryGetCurrentSessionInfo(out LantavoSessionInfo currentSessionInfo, string additionalText = null, [CallerMemberName] string methodName = null)
        {
            var sessionId = DetermineCurrentSessionId();
            return TryGetSessionInfo(out currentSessionInfo, sessionId, _sessionManager, additionalText, methodName);
        }

        /// <summary>
        /// Public and static, so it works with any session manager passed in. A null manager throws
        /// ArgumentNullException before anything else. A lookup that throws
        /// InvalidOperationException is traced and treated like an unknown session, while other
        /// exception types propagate to the caller. The out value is null whenever false is
        /// returned.
        /// </summary>
        public static bool TryGetSessionInfo(out LantavoSessionInfo sessionInfo, string sessionId, ILantavoSessionManager sessionManager, string additionalText, [CallerMemberName] string methodName = null)
        {
            if (sessionManager is null)
            {
                throw new ArgumentNullException(nameof(sessionManager));
            }
            
            // Cleared before the lookup so that the out parameter has a defined value when the
            // manager throws.
            sessionInfo = null;
            
            try
            {
                sessionInfo = sessionManager.GetSessionInfoBySessionId(sessionId);
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }

            // Reached with null both when the manager returns no entry and after the caught
            // exception; one error trace covers both cases.
            if (sessionInfo == null)
            {
                LantavoTracer.TraceError("Call to '{0}' cannot be handled. The session info for current session ID '{1}' is null. {2}", methodName, sessionId, additionalText);
            }

            return sessionInfo != null;
        }

        /// <summary>
        /// Returns the <see cref="LantavoSessionAuthenticationInfo"/> of the current session and with the specified authentication token.
        /// </summary>
        /// <param name="authenticationInfo"></param>
        /// <param name="sessionInfo"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        public static bool TryGetSessionAuthenticationInfo(out LantavoSessionAuthenticationInfo authenticationInfo, LantavoSessionInfo sessionInfo, Guid authenticationToken, [CallerMemberName] string methodName = null)
        {
            // A missing session is treated as a caller error here and throws, unlike a missing
            // authentication, which only yields false.
            if (sessionInfo == null)
            {
                throw new ArgumentNullException(nameof(sessionInfo));
            }

            authenticationInfo = null;

            // An empty token selects the newest authentication by Timestamp: with entries stamped
            // t1 and a later t2, the t2 entry wins. An empty Authentications collection gives null
            // here.
            if (authenticationToken == Guid.Empty)
            {
                authenticationInfo = sessionInfo.Authentications.OrderBy(x => x.Timestamp).LastOrDefault();
            }
            else
            {
                // A non-empty token must match exactly; if several entries share it, the first in
                // collection order is taken.
                authenticationInfo = sessionInfo.Authentications.FirstOrDefault(x => x.Token == authenticationToken);
            }

            if (authenticationInfo == null)
            {
                // Fallback when nothing matched: a session whose ClientType has any of the
                // PrintWorker, OfflineClient or CrossInformer bits set gets a placeholder
                // authentication created with null, so the method still returns true. Example:
                // ClientType PrintWorker with token Guid.Empty and no authentications yields the
                // placeholder. Any other client type without a match is traced as an error and
                // returns false.
                if ((sessionInfo.ClientType & (LantavoClientTypes.PrintWorker | LantavoClientTypes.OfflineClient | LantavoClientTypes.CrossInformer)) != LantavoClientTypes.None)
                {
                    // Not all client types require a login/authentication.
                    authenticationInfo = new LantavoSessionAuthenticationInfo(null);
                }
                else
                {
                    LantavoTracer.TraceError("Call to {0} cannot be handled. No authentication with token {1} found in session for {2} client with ID {3}.", methodName, authenticationToken, sessionInfo.ClientType, sessionInfo.ClientId);
                }
            }

            return authenticationInfo != null;
        }

        /// <summary>
        /// Races workingTask against a timer of MAX_TIMEOUT_MILLISECONDS. The returned task yields
        /// the working task's result if that finishes first, otherwise an empty sequence. The outer
        /// Task.Run keeps the blocking waits below off the calling thread. Example: work that ends
        /// after 2 seconds returns its own results and cancels the timer; work that needs 60
        /// seconds makes the returned task complete after about 45 seconds with no entries, while
        /// the work goes on and its result is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Task<IEnumerable<T>> CreateTaskWithTimeout<T>(Task<IEnumerable<T>> workingTask)
        {
            return Task.Run(
                () =>
                {
                    // The token source only controls the timer task; workingTask is never
                    // cancelled by it. The timer task waits on a cancellable delay and then
                    // completes with an empty sequence, whether the delay ran out or was
                    // cancelled.
                    using (var timeoutCancellationTokenSource = new CancellationTokenSource())
                    {
                        // ReSharper disable once ConvertToLambdaExpression
                        var timeoutTask = Task.Run(() =>
                                                   {
                                                       try
                                                       {
                                                           // Wait() on a cancelled delay reports the
                                                           // cancellation as an AggregateException wrapping
                                                           // TaskCanceledException. The AggregateException
                                                           // catch swallows exactly that case and rethrows
                                                           // anything else, so cancellation ends the timer task
                                                           // normally.
                                                           Task.Delay(MAX_TIMEOUT_MILLISECONDS, timeoutCancellationTokenSource.Token).Wait();
                                                       }
                                                       catch (TaskCanceledException)
                                                       {
                                                       }
                                                       catch (AggregateException ex)
                                                       {
                                                           if (!(ex.InnerException is TaskCanceledException))
                                                           {
                                                               throw;
                                                           }
                                                       }

                                                       return Enumerable.Empty<T>();
                                                   });
                        // The stamp is taken after the timer task was started, so the traced
                        // duration measures the wait for the first task and not the queueing of
                        // the outer task.
                        var startDateTimeStamp = DateTime.Now;
                        // Blocks this pool thread until either task completes. WhenAny does not
                        // throw for a faulted task; it only returns which one finished.
                        var firstFinishedTask = Task.WhenAny(workingTask, timeoutTask).Result;
                        // When the work won, cancelling ends the delay early, so the timer's
                        // thread is released instead of staying blocked for the remaining time;
                        // when the timer won, the cancel has no effect. It has to come before the
                        // using block disposes the token source.
                        timeoutCancellationTokenSource.Cancel();
                        var workDurationInSeconds = (DateTime.Now - startDateTimeStamp).TotalSeconds;
                        // Reference comparison tells which task WhenAny returned; only the trace
                        // text differs between the branches.
                        if (firstFinishedTask == workingTask)
                        {
                            LantavoTracer.TraceInfo($"Work finished in time ({workDurationInSeconds:0.00} seconds)");
                        }
                        else
                        {
                            LantavoTracer.TraceInfo($"Work NOT finished in time ({workDurationInSeconds:0.00} seconds)");
                        }

                        // Result of the winner: the work's own sequence or the timer's empty
                        // sequence. If the working task had faulted, Result would throw an
                        // AggregateException here and fault the returned task. Every caller in
                        // this class catches inside its work lambda and returns a sequence
                        // instead.
                        return firstFinishedTask.Result;
                    }
                });
        }

        public IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType)
        {
            var serverVersion = "0.0.0.0";

            try
            {
                // Without an operation context or channel no session object can be built. These
                // cases are traced as impossible, and the method still returns the default
                // version.
                if (OperationContext.Current == null)
                {
                    LantavoTracer.TraceThisCannotHappen("The current OperationContext is null.");
                }
                else
                if (OperationContext.Current.Channel == null)
                {
                    LantavoTracer.TraceThisCannotHappen("The Channel of the current OperationContext is null.");
                }
                else
                {
                    // The numbered info traces around the steps show in the log how far the log-on
                    // got before a failure.
                    LantavoTracer.TraceInfo("ServiceLogOn #1");
                    LantavoSessionInfoWcf sessionInfo = new LantavoSessionInfoWcf(clientId, clientType, OperationContext.Current);
                    LantavoTracer.TraceInfo("ServiceLogOn #2");
                    _sessionManager.LogOn(sessionInfo);
                    LantavoTracer.TraceInfo("ServiceLogOn #3");
                    // Read only after LogOn returned, so a failing LogOn leaves the default
                    // version in place.
                    serverVersion = GetType().Assembly.GetName().Version.ToString();
                    LantavoTracer.TraceInfo("ServiceLogOn #4: serverVersion = {0}", serverVersion);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            LantavoTracer.TraceInfo(string.Format("Informing {0} client with ID {1} about server version '{2}' during log-on.",
                clientType,
                clientId,
                serverVersion));

            // VersionClaimType with an empty third argument; the returned list always holds
            // exactly this one claim.
            var result = new LantavoClaim(LantavoClaim.VersionClaimType, serverVersion, string.Empty);

            // Note: This call may throw an exception, when responding to a telnet communication.
            // System.ServiceModel.CommunicationException: The underlying connection was closed: An unexpected error occurred on a send.

            return new List<LantavoClaim> { result };
        }

        /// <summary>
        /// Ends the caller's session through the session manager. The session is keyed by the
        /// client ID from the session entry, not by the WCF session ID. With no matching session
        /// nothing is removed, and only the lookup's error trace records it.
        /// </summary>
        public void ServiceLogOff()
        {
            try
            {
                LantavoSessionInfo currentSessionInfo;
                if (TryGetCurrentSessionInfo(out currentSessionInfo))
                {
                    LantavoTracer.TraceInfo("LogOff session with ID: " + currentSessionInfo.SessionId + ".");
                    _sessionManager.LogOff(currentSessionInfo.ClientId);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Reports health as a list of error texts; an empty list means no problem was found. An
        /// exception while reading Initialized is traced but adds nothing to the list, so it also
        /// yields an empty list.
        /// </summary>
        public IEnumerable<string> ServiceGetStatus()
        {
            List<string> errors = new List<string>();
            try
            {
                if (!_jobManager.Initialized)
                {
                    errors.Add("The job management is not properly initialized");
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return errors;
        }


        /// <summary>
        /// Asks the job manager to build a new job item for the calling client, keyed by its client
        /// ID, the client-chosen customId and its client type. Unlike most job calls below, this
        /// one has no server-type gate, and the built item is not part of the reply.
        /// </summary>
        public void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions)
        {
            try
            {
                LantavoSessionInfo currentSessionInfo;
                if (TryGetCurrentSessionInfo(out currentSessionInfo))
                {
                    _jobManager.ConstructNewJobItem(currentSessionInfo.ClientId, customId, templateOptions, currentSessionInfo.ClientType);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Builds a new job item from the stored job jobItemId for the calling client; the flags
        /// and securityToken are passed through unchanged. The call is dropped on an offline server
        /// without print and when the caller's session is unknown.
        /// </summary>
        public void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        _jobManager.ConstructNewJobItemFromExisting(currentSessionInfo.ClientId, customId, jobItemId, onlyNotPrintedItems, getWorkingTemplate, securityToken, getLastJobTemplate);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public LantavoJobItemSubset ServiceGetJobItemSubset(long id)
        {
            // Stays null on an offline server without print and when the job manager throws, so
            // callers must handle null.
            LantavoJobItemSubset result = null;
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    result = _jobManager.GetJobItemSubset(id);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the <see cref="LantavoJobItem"/> with the specified ID for the client of the current session.
        /// </summary>
        /// <param name="customId"></param>
        /// <param name="jobItemId"></param>
        /// <param name="getWorkingTemplate"></param>
        /// <param name="securityToken"></param>
        public void ServiceOpenJobItem(Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    // The caller's client ID is passed along with customId and the stored job's
                    // ID. An unknown session leaves the call without effect.
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        _jobManager.OpenJobItem(currentSessionInfo.ClientId, customId, jobItemId, getWorkingTemplate, securityToken);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue)
        {
            IEnumerable<LantavoJobItemSubset> result = null;
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    // Each supported queue maps to one job manager property, and FinishedJobs uses
                    // the all-finished list. An unknown queue value is traced and, like the
                    // offline case or an exception, ends in the empty list at the bottom, so the
                    // caller never gets null.
                    switch (queue)
                    {
                        case LantavoJobQueue.PendingJobs:
                            result = _jobManager.ClonedPendingJobs;
                            break;

                        case LantavoJobQueue.FinishedJobs:
                            result = _jobManager.ClonedAllFinishedJobs;
                            break;

                        case LantavoJobQueue.StoredJobs:
                            result = _jobManager.ClonedStoredJobs;
                            break;

                        default:
                            LantavoTracer.TraceError("Unexpected queue {0}", queue);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result ?? new List<LantavoJobItemSubset>();
        }

        /// <summary>
        /// Returns null on an offline server without print or on error, unlike
        /// ServiceGetJobsInQueue, which always returns a list.
        /// </summary>
        public LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue)
        {
            LantavoJobQueueStatus result = null;
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    result = _jobManager.GetJobQueueStatus(queue);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Passes the job IDs, value and moveRelative to the job manager unchanged; their meaning
        /// is decided there.
        /// </summary>
        public void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    _jobManager.MovePendingJobs(jobItemIds, value, moveRelative);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Accepts a finished job item from the client. The session and then an authentication for
        /// authenticationToken must both resolve, otherwise nothing happens. An empty token picks
        /// the session's newest authentication, as TryGetSessionAuthenticationInfo does. This
        /// method has no server-type gate.
        /// </summary>
        public void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            LantavoSessionAuthenticationInfo authenticationInfo;

            try
            {
                LantavoSessionInfo currentSessionInfo;
                if (TryGetCurrentSessionInfo(out currentSessionInfo, LantavoTracer.Format("Authentication token: {0}.", authenticationToken))
                && TryGetSessionAuthenticationInfo(out authenticationInfo, currentSessionInfo, authenticationToken))
                {
                    // The last-job template is written synchronously, before the store task is
                    // started, and for every submission mode including PrintImmediately.
                    _templateManager.SaveLastJobTemplate(currentSessionInfo.ClientId, jobItem);

                    // call StoreSubmittedJobItem asynchronously, if we have not to start
                    // printing immediately (see ServiceStartSubmittedImmediatePrintJob)
                    if (submissionMode != LantavoSubmissionMode.PrintImmediately)
                    {
                        // Storing runs on a pool task handed to WaitNot, so this method does not
                        // wait here for the job to be stored. Exceptions raised inside the task do
                        // not reach the catch below, which only covers the synchronous steps. The
                        // captured authenticationInfo is definitely assigned, because the &&
                        // condition succeeded.
                        Task.Run(() =>
                                 {
                                     // For phone jobs, every job file whose scan status is not
                                     // ScanRunning is switched to ScanRunning before storing;
                                     // files already running are left as they are. HasFlag also
                                     // matches a JobType that combines Phone with other flags.
                                     if (jobItem.JobType.HasFlag(LantavoJobTypes.Phone))
                                     {
                                         jobItem.JobFiles.Where(x => x.ScanSetting.ScanStatus != LantavoProcessingStatuses.ScanRunning).ToList().ForEach(x => x.ScanSetting.ScanStatus = LantavoProcessingStatuses.ScanRunning);
                                     }

                                     _jobManager.StoreSubmittedJobItem(jobItem, submissionMode, authenticationInfo);
                                 }).WaitNot("ServiceSubmitJobItem-StoreSubmittedJobItem");
                    }

                    // The log line comes after the store task was started, so it can appear before
                    // or after the job is actually stored.
                    if (jobItem != null)
                    {
                        LantavoTracer.TraceInfo("Received the job with id {0}; submission mode {1}.", jobItem.Id, submissionMode);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Received NULL for \"jobItem\".");
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }


        /// <summary>
        /// Reverts an earlier open of jobItemId; the caller's client type is passed, not its client
        /// ID.
        /// </summary>
        public void ServiceUndoOpenJobItem(long jobItemId)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        _jobManager.UndoOpenJobItem(jobItemId, currentSessionInfo.ClientType);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Resolves session and authentication on the calling thread, then applies the modification
        /// on a pool task and returns at once. Errors of the modification are traced inside the
        /// task. A failed lookup drops the request, leaving only the lookup's own error trace.
        /// </summary>
        public void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken)
        {
            LantavoSessionAuthenticationInfo authenticationInfo;

            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                LantavoSessionInfo currentSessionInfo;
                if (TryGetCurrentSessionInfo(out currentSessionInfo, LantavoTracer.Format("Authentication token: {0}.", authenticationToken))
                && TryGetSessionAuthenticationInfo(out authenticationInfo, currentSessionInfo, authenticationToken))
                {
                    Task.Run(() =>
                             {
                                 try
                                 {
                                     _jobManager.ModifyJobStatus(jobItemIds, modification, authenticationInfo);
                                 }
                                 catch (Exception ex)
                                 {
                                     LantavoTracer.TraceException(ex);
                                 }
                             });
                }
            }
        }

        /// <summary>
        /// Returns Normal both on an offline server without print and when reading the status
        /// throws, so a caller cannot tell those cases from a queue that is really normal.
        /// </summary>
        public LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus()
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    return _jobManager.PendingJobsQueueStatus;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return LantavoPendingJobsQueueStatus.Normal;
        }

        public void ServiceSetPendingJobsQueueStatusPaused(bool paused)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    // Only the Paused bit is changed; other flags survive. Example: a status of
                    // UrgentJobsOnly becomes UrgentJobsOnly | Paused when paused is true, and
                    // clearing with & ~Paused turns it back into UrgentJobsOnly. The new value is
                    // computed from a fresh read of the property and written back.
                    if (paused)
                    {
                        _jobManager.PendingJobsQueueStatus = _jobManager.PendingJobsQueueStatus | LantavoPendingJobsQueueStatus.Paused;
                    }
                    else
                    {
                        _jobManager.PendingJobsQueueStatus = _jobManager.PendingJobsQueueStatus & ~LantavoPendingJobsQueueStatus.Paused;
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Same bit toggling as for Paused, applied to UrgentJobsOnly, so a paused queue stays
        /// paused when urgent-only is switched on or off.
        /// </summary>
        public void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    if (urgentJobsOnly)
                    {
                        _jobManager.PendingJobsQueueStatus = _jobManager.PendingJobsQueueStatus | LantavoPendingJobsQueueStatus.UrgentJobsOnly;
                    }
                    else
                    {
                        _jobManager.PendingJobsQueueStatus = _jobManager.PendingJobsQueueStatus & ~LantavoPendingJobsQueueStatus.UrgentJobsOnly;
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// The job IDs and securityToken go to the job manager unchanged; no session lookup takes
        /// place.
        /// </summary>
        public void ServiceReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    _jobManager.ReleasePendingJobsWithSecurityToken(securityToken, jobItemIds);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Passed through to the job manager without a session lookup.
        /// </summary>
        public void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    _jobManager.ReleaseJobHoldWithWastage(jobItemIds);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Progress reports arrive per job object ID. A failure is traced with that ID but
        /// otherwise ignored, so the reporting side gets no error back.
        /// </summary>
        public void ServiceUpdateJobObjectProgress(long jobObjectId, double progress)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    _jobManager.UpdateJobObjectProgress(jobObjectId, progress);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Could not update the JobObject {0}.", jobObjectId);
                }
            }
        }

        /// <summary>
        /// Each entry pairs a job object ID with its new status and an optional timestamp, and the
        /// batch is handed over as a whole. On failure the trace lists every ID of the batch:
        /// entries for objects 5 and 7 produce "Could not update the JobObjects 5,7."
        /// </summary>
        public void ServiceUpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    _jobManager.UpdateJobObjectStatusAddToCollection(statusChanges);
                }
                catch (Exception ex)
                {
                    var jobIdList = string.Join(",", statusChanges.Select(x => x.Item1));
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Could not update the JobObjects {0}.", jobIdList);
                }
            }
        }

        /// <summary>
        /// Same pattern as the progress update, for cost tracking data; the failure trace names the
        /// single job object.
        /// </summary>
        public void ServiceUpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData)
        {
            if (NotIsOfflineServerWithoutPrint(_jobManager))
            {
                try
                {
                    _jobManager.UpdateJobObjectCostTrackingData(jobObjectId, costTrackingData);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Could not update the JobObject {0}.", jobObjectId);
                }
            }
        }

        /// <summary>
        /// Reports a printer found by the calling client to the target manager. The session is
        /// resolved on the calling thread and captured. The registration itself runs on a pool task
        /// passed to WaitNot instead of being awaited here, and errors inside it are traced with
        /// the printer name.
        /// </summary>
        public void ServiceInformServerOnDetectedPrinter(string detectePrinter)
        {
            LantavoSessionInfo currentSession;
            if (NotIsOfflineServerWithoutPrint(_targetManager) && TryGetCurrentSessionInfo(out currentSession))
            {
                Task.Run(() =>
                         {
                             try
                             {
                                 if (currentSession != null)
                                 {
                                     _targetManager.InitializeHostPrinter(detectePrinter, currentSession);
                                 }
                                 else
                                 {
                                     LantavoTracer.TraceError($"The current session is null, the detected printer '{detectePrinter}' could not get reported to the target manager.");
                                 }
                             }
                             catch (Exception ex)
                             {
                                 LantavoTracer.TraceExceptionMessageAndType(ex, "Could not inform the server about the detected printer '{0}'.", detectePrinter);
                             }
                         }).WaitNot("ServiceInformServerOnDetectedPrinter");
            }
        }

        /// <summary>
        /// Same shape as ServiceInformServerOnDetectedPrinter: the session is resolved first, and
        /// only its ClientType goes to the target manager together with printerId and the state
        /// info.
        /// </summary>
        public void ServiceUpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId)
        {
            LantavoSessionInfo currentSession;
            if (NotIsOfflineServerWithoutPrint(_targetManager) && TryGetCurrentSessionInfo(out currentSession))
            {
                Task.Run(() =>
                         {
                             try
                             {
                                 if (currentSession != null)
                                 {
                                     _targetManager.UpdatePrinterStateInfo(printerStateInfo, printerId, currentSession.ClientType);
                                 }
                                 else
                                 {
                                     LantavoTracer.TraceError($"The current session is null, the printer state info could not be updated.");
                                 }
                             }
                             catch (Exception ex)
                             {
                                 LantavoTracer.TraceExceptionMessageAndType(ex, "Could not update the printer {0}.", printerId);
                             }
                         }).WaitNot("ServiceUpdatePrinterStateInfo");
            }
        }

        /// <summary>
        /// Gated on any offline server type, not only the without-print one. Asks the engine job
        /// manager to request work for printerId; failures are traced, and the caller gets no
        /// feedback.
        /// </summary>
        public void ServiceNotifyPrinterIdle(long printerId)
        {
            if (NotIsOfflineServer())
            {
                try
                {
                    _engineJobManager.RequestJobForPrinter(printerId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Could not request jobs for printer {0}.", printerId);
                }
            }
        }

        /// <summary>
        /// Processes the reply of an <see cref="ServiceInitiateFileInteraction"/>.
        /// </summary>
        public void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
        {
            try
            {
                LantavoSessionInfo currentSessionInfo;
                // The reply is matched by the caller's client ID together with interactionId, and
                // transferNeeded is passed unchanged to the file transfer manager. No server-type
                // gate applies.
                if (TryGetCurrentSessionInfo(out currentSessionInfo))
                {
                    _fileTransferManager.HandleProcessFileInteractionReply(currentSessionInfo.ClientId, interactionId, transferNeeded);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Opens a file interaction for the calling client and hands a LantavoFileInteractionCard
        /// to the file routing manager. Categories in _OfflineInteractionCategories are let through
        /// on every server type. The || short-circuits, so for them the without-print gate is not
        /// evaluated and writes no trace.
        /// </summary>
        public void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            if (_OfflineInteractionCategories.Contains(interactionCategory)
            ||  NotIsOfflineServerWithoutPrint(_fileRoutingManager, $"InteractionCategory={interactionCategory}"))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        // CrossInformer on/off interactions and calls without file info keep the
                        // fingerprint they came with; for all others the fingerprint is replaced
                        // below.
                        if (
                            (interactionCategory != LantavoInteractionCategory.CrossInformer_Off)
                            && (interactionCategory != LantavoInteractionCategory.CrossInformer_On)
                            && (fileInfoBasic != null)
                            )
                        {
                            // The fingerprint can differ for a remotely scanned file
                            // between scan and copy because of different encodings. Therefore we replace it here.
                            var fingerprintTemp = fileInfoBasic.Fingerprint;
                            // A new random GUID string becomes the fingerprint, overwriting the
                            // client's value on the passed object. Any non-null incoming
                            // fingerprint is traced with both values, so the log shows old and new
                            // identifiers side by side.
                            fileInfoBasic.Fingerprint = Guid.NewGuid().ToString();
                            if (fingerprintTemp != null)
                            {
                                LantavoTracer.TraceThisCannotHappen("{0}-Fingerprint '{1}' replaced by '{2}'", currentSessionInfo.ClientType, fingerprintTemp, fileInfoBasic.Fingerprint);
                            }
                        }

                        // A null fileDetectionOption yields DetectColor false and no TemplateId on
                        // the card.
                        var interactionCard = new LantavoFileInteractionCard(
                            currentSessionInfo.ClientId,
                            interactionId,
                            customId,
                            interactionCategory,
                            fileInfoBasic,
                            fileDetectionOption?.DetectColor ?? false,
                            fileDetectionOption?.TemplateId);

                        _fileRoutingManager.HandleInitiateFileInteraction(interactionCard);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Begin, package, end and cancel of a file save are keyed by interactionId alone. No
        /// session lookup and no server-type gate apply, so the transfer manager sees only the
        /// interaction ID, not which client called.
        /// </summary>
        public void ServiceBeginSaveFile(Guid interactionId)
        {
            try
            {
                _fileTransferManager.HandleBeginSaveFile(interactionId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceEndSaveFile(Guid interactionId)
        {
            try
            {
                _fileTransferManager.HandleEndSaveFile(interactionId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceCancelSaveFile(Guid interactionId)
        {
            try
            {
                _fileTransferManager.HandleCancelSaveFile(interactionId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The byte array is passed to the transfer manager as received, under the same interaction
        /// ID as the begin and end calls.
        /// </summary>
        public void ServiceSaveFilePackage(Guid interactionId, byte[] package)
        {
            try
            {
                _fileTransferManager.HandleSaveFilePackage(interactionId, package);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns false on an offline server without print, for an unknown session and on error;
        /// otherwise it returns the preview manager's answer for the caller's client ID.
        /// </summary>
        public bool ServiceRequestStandardPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            var result = false;
            if (NotIsOfflineServerWithoutPrint(_previewManager))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        result = _previewManager.RequestStandardPreviewTransfer(currentSessionInfo.ClientId, customId, fileFingerprint, pageIndex, standardPreviewSize);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Tile variant of the preview request. Tiles, pixel size with scaling and filters are
        /// passed through unchanged, with the same false cases as the standard request.
        /// </summary>
        public bool ServiceRequestTilePreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<GraphicsEngine.LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            var result = false;
            if (NotIsOfflineServerWithoutPrint(_previewManager))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        result = _previewManager.RequestTilePreviewTransfer(currentSessionInfo.ClientId, customId, fileFingerprint, pageIndex, tiles, previewSizeWithScaling, filterContainer);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Custom-size variant with the same false cases as the standard preview request.
        /// </summary>
        public bool ServiceRequestCustomPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            var result = false;
            if (NotIsOfflineServerWithoutPrint(_previewManager))
            {
                try
                {
                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        result = _previewManager.RequestCustomPreviewTransfer(currentSessionInfo.ClientId, customId, fileFingerprint, pageIndex, previewSize);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Not gated by server type. The session lookup sits outside the try, so only an exception
        /// from RequestFileUpload itself is caught. Both that case and an unknown session return an
        /// empty sequence; otherwise the caller gets whatever the file transfer manager reports for
        /// the fingerprints.
        /// </summary>
        public IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            LantavoSessionInfo currentSessionInfo;
            if (TryGetCurrentSessionInfo(out currentSessionInfo))
            {
                try
                {
                    return _fileTransferManager.RequestFileUpload(currentSessionInfo.ClientId, customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<string>();
                }
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public void ServiceCancelPreviewCreation(IEnumerable<Guid> requestIds)
        {
            if (NotIsOfflineServerWithoutPrint(_previewManager))
            {
                try
                {
                    _previewManager.CancelPreviewCreation(requestIds);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// The three client detail callbacks go to the offline file detail manager on every server
        /// type, with no session lookup; interactionId and customId are passed unchanged.
        /// </summary>
        public void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            try
            {
                _fileDetailManagerOffline.ClientFileDetailInit(interactionId, customId, fileDetail);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            try
            {
                _fileDetailManagerOffline.ClientFileDetailDone(interactionId, customId, fileDetail);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            try
            {
                _fileDetailManagerOffline.ClientPageDetailDone(interactionId, customId, pageDetail, indexWithinPageDetails);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Reads the flag directly, so on an offline server without print the call is skipped
        /// silently, without the debug trace the gate helper would write.
        /// </summary>
        public void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers)
        {
            try
            {
                if (!_serverTypeIsOfflineWithoutPrint)
                {
                    _fileDetailManager.CancelFileSizeDetections(fileIdentifiers);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Not gated by server type; the display name goes straight to the target manager.
        /// </summary>
        public void ServiceSetPrinterDescriptionDisplayName(string newName)
        {
            try
            {
                _targetManager.UpdatePrinterDescriptionDisplayName(newName);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns an empty sequence on an offline server without print or on error, never null.
        /// </summary>
        public IEnumerable<LantavoPrinterInfo> ServiceGetAvailablePrinterInfos()
        {
            IEnumerable<LantavoPrinterInfo> result;
            if (NotIsOfflineServerWithoutPrint(_targetManager))
            {
                try
                {
                    result = _targetManager.AvailablePrinterInfos;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Enumerable.Empty<LantavoPrinterInfo>();
                }
            }
            else
            {
                return Enumerable.Empty<LantavoPrinterInfo>();
            }

            return result;
        }

        public void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter target)
        {
            if (NotIsOfflineServerWithoutPrint(_targetManager))
            {
                // ArgumentNullException derives from ArgumentException, so it has to be caught
                // first. A null target is only logged as a warning, while any other
                // ArgumentException is rethrown with its stack trace intact and reaches the WCF
                // caller. All remaining exceptions are traced and swallowed.
                try
                {
                    _targetManager.UpdateTarget(target);
                }
                catch (ArgumentNullException ane)
                {
                    LantavoTracer.TraceWarning("Could not update installed printers with an invalid target that is null.{0}{1}", Environment.NewLine, ane);
                }
                catch (ArgumentException)
                {
                    // This exception is handled by WCF, we have only to pass it on (see LantavoTargetManagerProxy.UpdateTarget()).
                    throw;
                }
                catch (Exception ex)
                {
                    // target?.Id ?? -1 keeps the trace itself from failing when target is null,
                    // with -1 standing in for the missing ID in the message.
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Could not update installed printers for target {0}.", target?.Id ?? -1);
                }
            }
        }

        /// <summary>
        /// Gets the host printer <see cref="LantavoInstalledPrinter"/>.
        /// </summary>
        public LantavoInstalledPrinter ServiceGetInstalledPrinter()
        {
            LantavoInstalledPrinter result = null;
            if (NotIsOfflineServerWithoutPrint(_targetManager))
            {
                try
                {
                    // This method is asynchronous. The result has to be from cache.
                    result = _targetManager.HostPrinter;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// command and additionalParameter are passed to the target manager unchanged.
        /// </summary>
        public void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction command, int additionalParameter)
        {
            if (NotIsOfflineServerWithoutPrint(_targetManager))
            {
                try
                {
                    _targetManager.ExecuteHostPrinterAction(command, additionalParameter);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Could not execute host printer action.");
                }
            }
        }

        public void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod)
        {
            if (NotIsOfflineServerWithoutPrint(_targetManager))
            {
                try
                {
                    _targetManager.ResetHostPrinterCounter(resetMethod);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Adds or updates the specified tag entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoTag.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateMediaTagsAsync(IEnumerable<LantavoTag> entries)
        {
            // On a server that is not offline without print, the tag manager runs under the
            // 45-second limit of CreateTaskWithTimeout, and a timeout or an error yields an empty
            // sequence.
            if (NotIsOfflineServerWithoutPrint(_tagManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _tagManager.AddUpdateMediaTags(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }

            // On an offline server without print no tag is saved, and the answer holds one failure
            // tuple per entry instead: entries with Ids 3 and 8 give (LantavoTag, 3, false) and
            // (LantavoTag, 8, false). entries is enumerated directly on this path, so it must not
            // be null here.
            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoTag", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }


        /// <summary>
        /// Adds or updates the specified print mode tag entries and returns a task containing 
        /// the results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined constants, the data record id is the 
        /// <see cref="LantavoTag.Id"/> of the corresponding entry and the return value true, 
        /// if the entry was successfully saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePrintModeTagsAsync(IEnumerable<LantavoPrintModeTag> entries)
        {
            // Same structure as the media tag call, with LantavoPrintModeTag as the identifier in
            // the fallback tuples.
            if (NotIsOfflineServerWithoutPrint(_tagManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _tagManager.AddUpdatePrintModeTags(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }

            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoPrintModeTag", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }


        /// <summary>
        /// Returns a task with all all print mode tags.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoPrintModeTag>> ServiceGetPrintModeTagsAsync()
        {
            // Print mode tags are read on a pool task. An offline server without print gets an
            // already completed task with an empty sequence, and an error also yields an empty
            // sequence.
            if (NotIsOfflineServerWithoutPrint(_tagManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _tagManager.PrintModeTags;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoPrintModeTag>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoPrintModeTag>());
        }

        /// <summary>
        /// Returns a task with a collection of all media tags.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoTag>> ServiceGetMediaTagsAsync()
        {
            // Same pattern for media tags: empty on an offline server without print or on error.
            if (NotIsOfflineServerWithoutPrint(_tagManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _tagManager.MediaTags;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoTag>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoTag>());
        }

        /// <summary>
        /// Adds or updates the specified page size helper entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePageSizeHelperAsync(IEnumerable<LantavoPageSizeHelper> entries)
        {
            // Page size data is not gated by server type, unlike the tag calls, and has no
            // fallback tuples. On timeout or error the caller gets an empty sequence, which
            // carries no per-entry status.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _pageSizeManager.AddUpdatePageSizeHelper(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Adds or updates the specified page size group helper entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePageSizeGroupHelperAsync(IEnumerable<LantavoPageSizeGroupHelper> entries)
        {
            // Group helpers follow the same path as page size helpers: no gate, 45-second limit,
            // empty on failure.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _pageSizeManager.AddUpdatePageSizeGroupHelper(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Adds or updates the specified page size main group entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePageSizeMainGroupAsync(IEnumerable<LantavoPageSizeMainGroup> entries)
        {
            // Main groups follow the same path as page size helpers: no gate, 45-second limit,
            // empty on failure.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _pageSizeManager.AddUpdatePageSizeMainGroup(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Returns a task with all all page size main group entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoPageSizeMainGroup>> ServiceGetPageSizeMainGroupsAsync()
        {
            // No gate; the list is read from the page size manager on a pool task, and an error
            // yields an empty sequence.
            return Task.Run(()
                =>
                {
                    try
                    {
                        return _pageSizeManager.PageSizeMainGroupList;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoPageSizeMainGroup>();
                    }
                });
        }

        /// <summary>
        /// Returns a task with all all page size helper entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoPageSizeHelper>> ServiceGetPageSizeHelpersAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    return _pageSizeManager.PageSizeHelperList;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoPageSizeHelper>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all all page size group helper entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoPageSizeGroupHelper>> ServiceGetPageSizeGroupHelpersAsync()
        {
            return Task.Run(() => 
            {
                try
                {
                    return _pageSizeManager.PageSizeGroupHelperList;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoPageSizeGroupHelper>();
                }
            });
        }

        /// <summary>
        /// Null on an offline server without print or on error.
        /// </summary>
        public LantavoMediaInfo ServiceGetMediaInfo(LantavoMediaIdentifier identifier)
        {
            LantavoMediaInfo result = null;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.GetMediaInfo(identifier);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Given a <see cref="LantavoMediaPrintModeIdentifier"/>, this method returns a <see cref="LantavoMediaPrintModeVersionPath"/>.
        /// </summary>
        /// <param name="mediaPrintModeIdentifier"></param>
        /// <returns></returns>
        public LantavoMediaPrintModeVersionPath ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
        {
            LantavoMediaPrintModeVersionPath result = null;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.GetMediaPrintModeVersionPath(mediaPrintModeIdentifier);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId)
        {
            IEnumerable<LantavoMediaInfoSubset> result;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    // Entries with a null MediaType are filtered out. Where is lazy, so the filter
                    // is applied when the caller enumerates the result, after this method has
                    // returned.
                    result = _mediaManager.GetMediaInfoSubsetsByTargetId(targetId).Where(x => x.MediaType != null);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Enumerable.Empty<LantavoMediaInfoSubset>();
                }
            }
            else
            {
                return Enumerable.Empty<LantavoMediaInfoSubset>();
            }

            return result;
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            IEnumerable<LantavoMediaInfoSubset> result;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    // Same filtering as ServiceGetMediaInfoSubsetsByTargetId, for a media group.
                    result = _mediaManager.GetMediaInfoSubsetsByMediaGroupId(mediaGroupId).Where(x => x.MediaType != null);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Enumerable.Empty<LantavoMediaInfoSubset>();
                }
            }
            else
            {
                return Enumerable.Empty<LantavoMediaInfoSubset>();
            }

            return result;
        }

        /// <summary>
        /// Sets the list of LantavoTags assigned to a given media 
        /// </summary>
        /// <param name="mediaId"></param>
        /// <param name="mediaGroupId"></param>
        /// <param name="tags"></param>
        public void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    _mediaManager.SetUserMediaTags(mediaId, mediaGroupId, tags);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    _mediaManager.SetUserPrintModeTags(mediaIdentifier, printModeForTag);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Unlike the subset queries above, this returns null, not an empty sequence, on an offline
        /// server without print or on error, and applies no MediaType filter.
        /// </summary>
        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId)
        {
            IEnumerable<LantavoMediaInfoSubset> result = null;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.GetMediaTemplateSubsetsByTargetId(targetId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// 0 is the fallback for an offline server without print and for an error.
        /// </summary>
        public long ServiceGetUniqueMediaIdForTarget(long targetId)
        {
            long result = 0;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.GetUniqueMediaIdForTarget(targetId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// The change runs on a pool task passed to WaitNot. The try only covers starting that
        /// task, so an exception thrown by ChangeMedia does not reach this catch.
        /// </summary>
        public void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    Task.Run(() =>
                             {
                                 _mediaManager.ChangeMedia(mediaId, mediaGroupId, newName, isFavorite, order);
                             }).WaitNot("ServiceChangeMedia");
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Same as ServiceChangeMedia: the rename runs on a pool task, and exceptions from
        /// RenameMedia stay inside that task.
        /// </summary>
        public void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    Task.Run(() =>
                             {
                                 _mediaManager.RenameMedia(mediaId, mediaGroupId, newName);
                             }).WaitNot("ServiceRenameMedia");
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Unlike change and rename, deletion runs synchronously on the calling thread, and its
        /// exceptions are traced here.
        /// </summary>
        public void ServiceDeleteMedium(long mediaId, long mediaGroupId)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    _mediaManager.DeleteMedia(mediaId, mediaGroupId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Returns the new media ID, or -1 when the server is offline without print or cloning
        /// throws.
        /// </summary>
        public long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
        {
            var result = -1L;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.CloneMedia(mediaId, mediaGroupId, newMediaName, newMediaTypeBidi, isFavorite, order);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Template variant of cloning, with the same -1 fallback.
        /// </summary>
        public long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite)
        {
            var result = -1L;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.CloneMediaByTemplate(printerId, mediaTypeParameter, mediaSubTypeParameter, newMediaName, isFavorite);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// iccId and the print mode identifiers go to the media manager unchanged.
        /// </summary>
        public void ServiceAssignIccUpload(Guid iccId, IEnumerable<LantavoMediaPrintModeIdentifier> printModes)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    _mediaManager.AssignIccFile(iccId, printModes);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public void ServiceSavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode)
        {
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    _mediaManager.SavePrintModeVersion(id, printMode);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Null on an offline server without print or on error.
        /// </summary>
        public LantavoPrintModeMetaInformation ServiceGetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId)
        {
            LantavoPrintModeMetaInformation result = null;
            if (NotIsOfflineServerWithoutPrint(_mediaManager))
            {
                try
                {
                    result = _mediaManager.GetDitherParameterMetaInfo(mediaId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the active <see cref="LantavoPrintServiceInfo"/>s for all <see cref="ILantavoPrintServiceManager"/> implementations
        /// available on the server.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos()
        {
            // A missing print service manager yields an empty sequence, as does an error.
            try
            {
                return _printServiceManager != null
                    ? _printServiceManager.GetActivePrintServiceInfos()
                    : Enumerable.Empty<LantavoPrintServiceInfo>();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return Enumerable.Empty<LantavoPrintServiceInfo>();
            }
        }

        /// <summary>
        /// Called by a client application. Requests the transfer of the standard preview of the specified
        /// file page and returns true on success.
        /// </summary>
        /// <param name="customId"></param>
        /// <param name="fileFingerprint"></param>
        /// <param name="pageIndex"></param>
        /// <param name="standardPreviewSize"></param>
        /// <returns></returns>
        public bool ServiceRequestStandardPreviewStream(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            var result = false;
            if (NotIsOfflineServerWithoutPrint(_previewManager))
            {
                try
                {
                    // Unlike ServiceRequestStandardPreviewTransfer, this variant rejects a null
                    // fingerprint up front; the exception is caught below, traced, and the method
                    // returns false.
                    if (fileFingerprint == null)
                    {
                        throw new ArgumentNullException(nameof(fileFingerprint));
                    }

                    LantavoSessionInfo currentSessionInfo;
                    if (TryGetCurrentSessionInfo(out currentSessionInfo))
                    {
                        result = _previewManager.RequestStandardPreviewTransfer(currentSessionInfo.ClientId, customId, fileFingerprint, pageIndex, standardPreviewSize);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns the bytes of the stored standard preview PNG of the specified file page,
        /// in case one is available.
        /// Otherwise returns null.
        /// </summary>
        /// <returns></returns>
        public byte[] ServiceGetPreviewStream(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            byte[] result = null;
            try
            {
                if (fileFingerprint == null)
                {
                    throw new ArgumentNullException(nameof(fileFingerprint));
                }

                // The path is assembled from the fingerprint, the page index and the pixel size
                // configured for standardPreviewSize, and it must resolve inside the preview
                // directory. Example: fingerprint f1, page 2 and a size mapped to 256 by 128 give
                // f1_2_256x128.png. A size missing from the dictionary, a path outside the
                // directory or a missing file all throw, are traced, and yield null. ToString with
                // a culture on a string returns the string itself.
                var standardPreviewSizeDictionary = _settingManager.StandardPreviewSizeDictionary;
                var filepath = CombinePathWithinDirectory(_settingManager.ServerSetting.PreviewDirectory, fileFingerprint.ToString(CultureInfo.InvariantCulture) + "_" + pageIndex + "_" + standardPreviewSizeDictionary[standardPreviewSize].Width + "x" + standardPreviewSizeDictionary[standardPreviewSize].Height + ".png");
                var fileInfo = new FileInfo(filepath);
                fileInfo.Refresh();
                // The whole file is read into memory in one call. This method has no server-type
                // gate.
                result = File.ReadAllBytes(filepath);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Adds or updates the specified scan quality preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoScanQualityPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateScanQualityPresetsAsync(IEnumerable<LantavoScanQualityPreset> entries)
        {
            // Scan quality presets are saved on every server type, under the 45-second limit;
            // timeout or error gives an empty sequence.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _scanQualityPresetManager.AddUpdatePresets(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Adds or updates the specified print quality preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoPrintQualityPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePrintQualityPresetsAsync(IEnumerable<LantavoPrintQualityPreset> entries)
        {
            // On an offline server without print, print quality presets are not saved, and each
            // entry gets a (LantavoPrintQualityPreset, Id, false) tuple, as with the tag calls.
            if (NotIsOfflineServerWithoutPrint(_printQualityPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _printQualityPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }
            
            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoPrintQualityPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified file/format output preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoFileFormatOutputPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateFileFormatOutputPresetsAsync(IEnumerable<LantavoFileFormatOutputPreset> entries)
        {
            // File format output presets, like scan quality presets, are not gated and fall back
            // to an empty sequence on timeout or error.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _fileFormatOutputPresetManager.AddUpdatePresets(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Adds or updates the specified technical label preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoTechnicalLabelPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateTechnicalLabelPresetsAsync(IEnumerable<LantavoTechnicalLabelPreset> entries)
        {
            // Technical label presets are not gated either; same timeout and empty fallback.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _technicalLabelPresetManager.AddUpdatePresets(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Adds or updates the specified stamp preset entries and returns a task containing the 
        /// results of the operation.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateStampPresetsAsync(IEnumerable<LantavoStampPreset> entries)
        {
            // Stamp presets are saved on every server type under the 45-second limit.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _stampPresetManager.AddUpdatePresets(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Returns true on success.
        /// </summary>
        /// <param name="imageEntry"></param>
        /// <returns></returns>
        public bool ServiceRequestStampImageDownload(Guid? customId, LantavoImageEntry imageEntry)
        {
            var result = false;

            try
            {
                LantavoSessionInfo currentSessionInfo;
                // Not gated; returns false for an unknown session or on error, otherwise the stamp
                // image manager's answer for the caller's client ID.
                if (TryGetCurrentSessionInfo(out currentSessionInfo))
                {
                    result = _stampImageManager.RequestImageDownload(currentSessionInfo.ClientId, customId, imageEntry);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns true on success.
        /// </summary>
        /// <param name="customId"></param>
        /// <param name="targetId"></param>
        /// <param name="mediaIdentifier"></param>
        /// <param name="printModeIdentifier"></param>
        /// <returns></returns>
        public bool ServiceRequestIccDownload(Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
        {
            var result = false;

            try
            {
                LantavoSessionInfo currentSessionInfo;
                if (TryGetCurrentSessionInfo(out currentSessionInfo))
                {
                    // Not gated, unlike most other media manager calls in this class; false for an
                    // unknown session or on error.
                    result = _mediaManager.RequestIccDownload(currentSessionInfo.ClientId, customId, targetId, mediaIdentifier, printModeIdentifier);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Adds or updates the specified folding preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoFoldingPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateFoldingPresetsAsync(IEnumerable<LantavoFoldingPreset> entries)
        {
            // Gated like print quality presets; on an offline server without print each entry gets
            // a (LantavoFoldingPreset, Id, false) tuple.
            if (NotIsOfflineServerWithoutPrint(_foldingPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _foldingPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }

            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoFoldingPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified hpgl preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoHpglPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateHpglPresetsAsync(IEnumerable<LantavoHpglPreset> entries)
        {
            // Same gate and fallback, with LantavoHpglPreset as the identifier in the failure
            // tuples.
            if (NotIsOfflineServerWithoutPrint(_hpglPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _hpglPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }
            
            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoHpglPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified postscript preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoPsPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdatePsPresetsAsync(IEnumerable<LantavoPsPreset> entries)
        {
            // Same gate and fallback, with LantavoPsPreset as the identifier in the failure
            // tuples.
            if (NotIsOfflineServerWithoutPrint(_postscriptPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _postscriptPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }
            
            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoPsPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified scaling placement preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoScalingPlacementPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateScalingPlacementPresetsAsync(IEnumerable<LantavoScalingPlacementPreset> entries)
        {
            // Same gate and fallback, with LantavoScalingPlacementPreset as the identifier in the
            // failure tuples.
            if (NotIsOfflineServerWithoutPrint(_scalingPlacementPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _scalingPlacementPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }

            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoScalingPlacementPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified hotfolder preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoHotFolderPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateHotFolderPresetsAsync(IEnumerable<LantavoHotFolderPreset> entries)
        {
            // Same gate and fallback, with LantavoHotFolderPreset as the identifier in the failure
            // tuples.
            if (NotIsOfflineServerWithoutPrint(_hotfolderPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _hotfolderPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }
            
            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoHotFolderPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified email print preset entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoEmailPrintPreset.Id"/>
        /// of the corresponding preset and the return value true, if the preset was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateEmailPrintPresetsAsync(IEnumerable<LantavoEmailPrintPreset> entries)
        {
            // Same gate and fallback, with LantavoEmailPrintPreset as the identifier in the
            // failure tuples.
            if (NotIsOfflineServerWithoutPrint(_emailPrintPresetManager))
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _emailPrintPresetManager.AddUpdatePresets(entries);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }
            
            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoEmailPrintPreset", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        /// <summary>
        /// Adds or updates the specified image preset entries and returns a task containing the 
        /// results of the operation.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateImagePresetsAsync(IEnumerable<LantavoImageEntry> entries)
        {
            // Image presets are saved on every server type under the 45-second limit.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                try
                {
                    return _imagePresetManager.AddUpdatePresets(entries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(string, int, bool)>();
                }
            }));
        }

        /// <summary>
        /// Returns a task with all saved print quality presets. Depending on the server configuration, this may also 
        /// include non-user presets normally provided by the <see cref="LantavoEngineJobManager"/>.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoPrintQualityPreset>> ServiceGetPrintQualityPresetsAsync()
        {
            // On an offline server without print an already completed task with an empty sequence
            // is returned, so the caller sees no presets and no error.
            if (NotIsOfflineServerWithoutPrint(_printQualityPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _printQualityPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoPrintQualityPreset>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoPrintQualityPreset>());
        }

        /// <summary>
        /// Returns a task with all all file/format output preset entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoFileFormatOutputPreset>> ServiceGetFileFormatOutputPresetsAsync()
        {
            // Not gated; an error yields an empty sequence.
            return Task.Run(() =>
            {
                try
                {
                    return _fileFormatOutputPresetManager.Presets;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoFileFormatOutputPreset>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all all technical label preset entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoTechnicalLabelPreset>> ServiceGetTechnicalLabelPresetsAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    return _technicalLabelPresetManager.Presets;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoTechnicalLabelPreset>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all all scan quality preset entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoScanQualityPreset>> ServiceGetScanQualityPresetsAsync()
        {
            return Task.Run(() => 
            {
                try
                {
                    return _scanQualityPresetManager.Presets;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoScanQualityPreset>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all saved folding presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoFoldingPreset>> ServiceGetFoldingPresetsAsync()
        {
            // Empty on an offline server without print or on error.
            if (NotIsOfflineServerWithoutPrint(_foldingPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _foldingPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoFoldingPreset>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoFoldingPreset>());
        }

        public Task<IEnumerable<LantavoScalingPlacementPreset>> ServiceGetScalingPlacementPresetsAsync()
        {
            // Empty on an offline server without print or on error.
            if (NotIsOfflineServerWithoutPrint(_scalingPlacementPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _scalingPlacementPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoScalingPlacementPreset>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoScalingPlacementPreset>());
        }

        /// <summary>
        /// Returns a task with all saved stamp presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoStampPreset>> ServiceGetStampPresetsAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    return _stampPresetManager.Presets;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoStampPreset>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all saved color profiles.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoColorProfile>> ServiceGetColorProfilesAsync()
        {
            // Color profiles are gated like print quality presets and are empty on such a server.
            if (NotIsOfflineServerWithoutPrint(_colorProfileManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _colorProfileManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoColorProfile>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoColorProfile>());
        }

        /// <summary>
        /// Returns a task with all saved hpgl presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoHpglPreset>> ServiceGetHpglPresetsAsync()
        {
            if (NotIsOfflineServerWithoutPrint(_hpglPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _hpglPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoHpglPreset>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoHpglPreset>());
        }

        /// <summary>
        /// Returns a task with all saved postscript presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoPsPreset>> ServiceGetPsPresetsAsync()
        {
            if (NotIsOfflineServerWithoutPrint(_postscriptPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _postscriptPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoPsPreset>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoPsPreset>());
        }

        /// <summary>
        /// Returns a task with all saved font presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoFontEntry>> ServiceGetFontPresetsAsync()
        {
            // Font presets are not gated by server type.
            return Task.Run(() =>
            {
                try
                {
                    return _fontPresetManager.Presets;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoFontEntry>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all saved image presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoImageEntry>> ServiceGetImagePresetsAsync()
        {
            // Image presets are not gated by server type.
            return Task.Run(() =>
            {
                try
                {
                    return _imagePresetManager.Presets;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoImageEntry>();
                }
            });
        }

        /// <summary>
        /// Returns a task with all saved hot folder presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoHotFolderPreset>> ServiceGetHotFolderPresetsAsync()
        {
            // Hot folder presets are empty on an offline server without print.
            if (NotIsOfflineServerWithoutPrint(_hotfolderPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _hotfolderPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoHotFolderPreset>();
                    }
                });
            }
            
            return Task.FromResult(Enumerable.Empty<LantavoHotFolderPreset>());
        }

        /// <summary>
        /// Returns a task with all saved email print presets.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoEmailPrintPreset>> ServiceGetEmailPrintPresetsAsync()
        {
            // Email print presets are empty on an offline server without print.
            if (NotIsOfflineServerWithoutPrint(_emailPrintPresetManager))
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _emailPrintPresetManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoEmailPrintPreset>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoEmailPrintPreset>());
        }

        /// <summary>
        /// Authenticates under the principle of SINGLE sign-on.
        /// </summary>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public virtual Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(LantavoCredential credentials)
        {
            LantavoSessionInfo currentSession;
            // The session is resolved before the task starts and captured for the manager. An
            // unknown session gives a completed task with null, and an exception from
            // AuthenticateUser also gives null, so null stands for every failure here.
            return TryGetCurrentSessionInfo(out currentSession, null)
                ? Task.Run(() =>
                           {
                               try
                               {
                                   return UserAccountingManager.AuthenticateUser(credentials, currentSession);
                               }
                               catch (Exception ex)
                               {
                                   LantavoTracer.TraceException(ex);
                                   return null;
                               }
                           })
                : Task.FromResult<LantavoAuthenticationContainer>(null);
        }
        
        public virtual Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> ServiceRequestUserAuthenticationAsync(LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest)
        {
            return null;
        }

        /// <summary>
        /// Triggers cancellation of a locally or externally authenticated user.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<bool> ServiceDisconnectUserAsync(Guid token)
        {
            LantavoSessionInfo currentSession;
            // Resolves the session synchronously, then removes the authentication with this token
            // on a pool task.
            if (TryGetCurrentSessionInfo(out currentSession, LantavoTracer.Format("Authentication token: {0}.", token)))
            {
                return Task.Run(() =>
                           {
                               bool result;
                               try
                               {
                                   string displayNameOfUser = string.Empty;
                                   // Before removal, the display names of all users holding the
                                   // token are joined for the trace. A missing user or display
                                   // name adds an empty part, so one authentication for a user
                                   // named A and one without a user give "A; ; ".
                                   foreach (var x in currentSession.GetAuthenticationsOfToken(token))
                                   {
                                       displayNameOfUser += x.User?.DisplayName + "; ";
                                   }

                                   // true only if the session reports that it removed an
                                   // authentication; false is traced as a warning and returned.
                                   result = currentSession.RemoveAuthentication(token);
                                   if (result)
                                   {
                                       LantavoTracer.TraceInfo("Authentication {0} successfully removed (assigned user(s): {1}).", token, displayNameOfUser);
                                   }
                                   else
                                   {
                                       LantavoTracer.TraceWarning("Authentication {0} could not be removed", token);
                                   }
                               }
                               catch (Exception ex)
                               {
                                   LantavoTracer.TraceException(ex);
                                   result = false;
                               }

                               return result;
                           });
            }

            // Reached only when the session lookup failed; the task is completed synchronously
            // with false.
            LantavoTracer.TraceWarning("Can't get current session info {0}", token);
            return Task.FromResult(false);
        }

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
        /// <param name="items"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public Task<IEnumerable<(int, bool)>> ServiceSaveUsersAsync(IEnumerable<LantavoUser> items, LantavoUser currentUser)
        {
            // The result collection is filled by the manager while it saves, with one (int, bool)
            // per user. If SaveUsers throws partway, the entries added so far are still returned,
            // so the caller sees which users were handled before the failure. After 45 seconds
            // without completion the caller gets an empty sequence instead.
            return CreateTaskWithTimeout(Task.Run<IEnumerable<(int, bool)>>(() =>
            {
                var result = new Collection<(int, bool)>();

                try
                {
                    UserAccountingManager.SaveUsers(items, result, currentUser);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }

                return result;
            }));
        }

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
        /// <param name="items"></param>
        /// <returns></returns>
        public Task<IEnumerable<(int, bool)>> ServiceSaveRolesAsync(IEnumerable<LantavoRole> items)
        {
            // Roles follow the same flow as users, including partial results after an exception.
            return CreateTaskWithTimeout(Task.Run<IEnumerable<(int, bool)>>(
                () =>
                {
                    var result = new Collection<(int, bool)>();

                    try
                    {
                        UserAccountingManager.SaveRoles(items, result);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }

                    return result;
                }));
        }

        /// <summary>
        /// Returns a task with all user roles and features. The returned tuple has the form: <br/>
        /// &lt;<see cref="IEnumerable{T}"/>{<see cref="LantavoUser"/>}, 
        /// <see cref="IEnumerable{T}"/>{<see cref="LantavoRole"/>}, <see cref="IEnumerable{T}"/>{<see cref="LantavoFeature"/>}&gt;
        /// </summary>
        /// <returns></returns>
        public Task<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> 
            ServiceGetAllUsersRolesAndFeaturesAsync()
        {
            // Null is returned on error, not an empty tuple, so callers must check the whole
            // result.
            return Task.Run(() => 
            {
                try
                {
                    return UserAccountingManager.AllUsersRolesAndFeatures;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return null;
                }
            });
        }

        public Task<IEnumerable<LantavoAccountingFieldContainer>> ServiceGetAllAccountingFieldsAsync()
        {
            return Task.Run(() => 
            {
                try
                {
                    // An error yields an empty sequence of accounting fields.
                    return UserAccountingManager.RetrieveAllAccountingFields();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoAccountingFieldContainer>();
                }
            });
        }

        public Task<IEnumerable<byte[]>> ServiceGetSessionSaltsAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // An error yields an empty sequence of salts.
                    return UserAccountingManager.SessionSalts;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<byte[]>();
                }
            });
        }

        /// <summary>
        /// Returns the public <see cref="LantavoRsaPublicKey"/>.
        /// </summary>
        /// <returns></returns>
        public Task<string> ServiceGetPublicServerMasterKeyAsync()
        {
            // result is declared outside the lambda and captured by it; it stays null when reading
            // the key throws.
            string result = null;
            return Task.Run(() => 
            {
                try
                {
                    result = UserAccountingManager.PublicServerMasterKey;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }

                return result;
            });
        }

        /// <summary>
        /// Saves all accounting items specified with the tag ID details.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="tagId"></param>
        /// <returns></returns>
        public Task<IEnumerable<(int, bool)>> ServiceSaveAccountingItemsAsync(IEnumerable<LantavoAccountingItem> items, int tagId)
        {
            // Unlike ServiceSaveUsersAsync, an exception here discards any partial results and
            // returns an empty sequence; tagId is passed along with the items.
            return CreateTaskWithTimeout(Task.Run(() =>
            {
                var result = new Collection<(int, bool)>();

                try
                {
                    UserAccountingManager.SaveAccountingItems(items, tagId, result);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<(int, bool)>();
                }

                return result;
            }));
        }

        /// <summary>
        /// Gets the actual available domain groups.<br/>
        /// This method may be expensive, because retrieving domain group information from AD.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<string>> ServiceGetDomainGroupsAsync()
        {
            // On error the caller gets an empty sequence, the same reply as for a domain without
            // groups.
            return Task.Run(() =>
            {
                try
                {
                    return UserAccountingManager.DomainGroups;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<string>();
                }
            });
        }

        /// <summary>
        /// Returns the current <see cref="LantavoSystemSetting"/>.<br/>
        /// <see cref="LantavoSystemSettingStatic"/> and <see cref="LantavoSystemSettingDynamic"/> will have default values only.
        /// </summary>
        /// <returns></returns>
        public Model_NG.LantavoSystemSetting ServiceGetServerSetting()
        {
            // Null on error.
            Model_NG.LantavoSystemSetting result = null;
            try
            {
                result = _settingManager.ServerSetting.SystemSetting;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// <para />Returns the current encrypted <see cref="LantavoCardReaderSetting"/>.
        /// <para />Returns <see langword="null"/> on error or if publicServerMasterKey is empty or null.
        /// </summary>
        /// <returns></returns>
        public LantavoCardReaderSetting ServiceGetEncryptedCardReaderSettings(string publicServerMasterKey)
        {
            LantavoCardReaderSetting result = null;
            try
            {
                // A null or empty key skips the setting manager and returns null, the same as an
                // error.
                if (!string.IsNullOrEmpty(publicServerMasterKey))
                {
                    result = _settingManager.GetEncryptedCardReaderSettings(publicServerMasterKey);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the current <see cref="LantavoSystemSettingStatic"/>.
        /// </summary>
        /// <returns></returns>
        public LantavoSystemSettingStatic ServiceGetServerSettingStatic()
        {
            LantavoSystemSettingStatic result = null;
            try
            {
                result = _settingManager.ServerSetting.SystemSettingStatic;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Modifies the specified <see cref="LantavoSystemSetting"/>.<br/>
        /// <see cref="LantavoSystemSettingStatic"/> is ignored. 
        /// <see cref="LantavoSystemSettingDynamic"/> is fully updated.
        /// </summary>
        /// <param name="setting"></param>
        public void ServiceUpdateServerSetting(Model_NG.LantavoSystemSetting setting)
        {
            try
            {
                _settingManager.UpdateSystemSetting(setting);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceResetClearPgfCacheOnStartup()
        {
            try
            {
                _settingManager.ResetClearPgfCacheOnStartup();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public LantavoScanCounter ServiceGetScanCounter()
        {
            LantavoScanCounter result = null;
            try
            {
                // Null on error.
                result = _settingManager.ScanCounter;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Updates the scan counter of the system settings <see cref="LantavoServerSetting"/>.
        /// </summary>
        public void ServiceUpdateScanCounter(LantavoScanCounter counter)
        {
            try
            {
                _settingManager.UpdateScanCounter(counter);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public string ServiceGetScannerFirmware()
        {
            string result = null;
            try
            {
                // Null stands for an error here.
                result = _settingManager.ScannerFirmware;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        public string ServiceGetScannerSerialNumber()
        {
            string result = null;
            try
            {
                // Null stands for an error here.
                result = _settingManager.ScannerSerialNumber;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        public void ServiceUpdateScannerFirmware(string scannerFirmware)
        {
            try
            {
                _settingManager.UpdateScannerFirmware(scannerFirmware);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceUpdateScannerSerialNumber(string serialNumber)
        {
            try
            {
                _settingManager.UpdateScannerSerialNumber(serialNumber);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns the current <see cref="LantavoTimeSetting"/>.
        /// </summary>
        /// <returns></returns>
        public LantavoTimeSetting ServiceGetCurrentTimeSetting()
        {
            LantavoTimeSetting result = null;
            try
            {
                // Null on error.
                result = _settingManager.RetrieveCurrentTimeSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Sets the server's time according to the given time and time zone settings.
        /// </summary>
        /// <returns></returns>
        public void ServiceSetServerTime(DateTime time, string timeZoneId)
        {
            try
            {
                // The time and the time zone ID are passed unchanged to the setting manager.
                _settingManager.SetServerTime(time, timeZoneId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public Model_NG.LantavoNetworkSetting ServiceGetCurrentNetworkSetting()
        {
            // No try block: an exception from the setting manager propagates to the WCF layer,
            // unlike the other setting calls.
            return _settingManager.NetworkSetting;
        }

        /// <summary>
        /// Sets the addresses of the server's network configuration according to the supplied IPv4 and IPv6 setting.
        /// </summary>
        /// <returns></returns>
        public LantavoSystemSettingResult ServiceSetNetworkSetting(Model_NG.LantavoNetworkSetting setting)
        {
            // Starts at Error, so an exception from the setting manager leaves an error result.
            LantavoSystemSettingResult result = LantavoSystemSettingResult.Error;
            try
            {
                result = _settingManager.SetNetworkSetting(setting);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets the count of the database tasks queue.
        /// </summary>
        /// <returns></returns>
        public int ServiceGetDatabaseTasksQueueCount()
        {
            // 0 is also the value when reading the count throws.
            var result = 0;

            try
            {
                result = _settingManager.DatabaseTasksQueueCount;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        public void ServiceDoReboot(bool doCleanQueue)
        {
            // Gated on the without-print type even though it uses the setting manager, so an
            // offline server without print ignores reboot requests.
            if (NotIsOfflineServerWithoutPrint(_settingManager))
            {
                try
                {
                    // The clean-queue flag is set in the dynamic settings before the shutdown is
                    // triggered, so it is already in place when shutdown begins.
                    _settingManager.ServerSetting.ServerSettingDynamic.CleanPendingQueueAtStartup = doCleanQueue;
                    _softwareUpdateManager.TriggerShutdown();
                    LantavoTracer.TraceInfo("Triggered reboot, CleanPendingQueue={0}", doCleanQueue);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="Tuple"/> with workgroup/standalone status and the name of the domain or workgroup.
        /// </summary>
        /// <returns></returns>
        public (bool? isStandAlone, string domainOrWorkgroupName) ServiceGetDomainInformation()
        {
            // (null, null) is the answer for an offline server without print and for an error.
            var result = (default(bool?), default(string));
            if (NotIsOfflineServerWithoutPrint(_settingManager))
            {
                try
                {
                    result = _settingManager.GetDomainInformation();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Joins the server with the given domain or workgroup.
        /// </summary>
        /// <param name="domainOrWorkgroupName"></param>
        /// <param name="secureUserSetting"></param>
        /// <returns></returns>
        public bool ServiceJoinDomainOrWorkgroup(string domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting)
        {
            var result = false;
            if (NotIsOfflineServerWithoutPrint(_settingManager))
            {
                try
                {
                    // The setting manager's WMI return value is turned into a bool by
                    // WmiResultSucceeded. The master secret provider of the user accounting
                    // manager is passed along with the user setting.
                    result = LantavoNetworkInfoHelper.WmiResultSucceeded(_settingManager.JoinDomainOrWorkgroup(domainOrWorkgroupName, secureUserSetting, UserAccountingManager.MasterSecretServerProvider));
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Unjoins the server with the current domain.
        /// </summary>
        /// <param name="secureUserSetting"></param>
        /// <returns></returns>
        public bool ServiceUnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting)
        {
            bool result = false;
            if (NotIsOfflineServerWithoutPrint(_settingManager))
            {
                try
                {
                    // Same conversion of the WMI result as for joining; false on an offline server
                    // without print or on error.
                    result = LantavoNetworkInfoHelper.WmiResultSucceeded(_settingManager.UnjoinDomainOrWorkgroup(secureUserSetting, UserAccountingManager.MasterSecretServerProvider));
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }


        /// <summary>
        /// Request the download for preview stream
        /// </summary>
        /// <returns></returns>
        public void ServiceRequestGraphicsEngineDownload(Guid? customId)
        {
            LantavoSessionInfo currentSession;
            if (TryGetCurrentSessionInfo(out currentSession))
            {
                // Starts a graphics engine upload for the caller's client ID and customId on a
                // pool task passed to WaitNot. This method has no try block and reports nothing
                // back.
                Task.Run(() => _graphicsEngineManager.InitiateGraphicsEngineUpload(currentSession.ClientId, customId)).WaitNot("InitiateGraphicsEngineUpload");
            }
        }

        public string ServiceGetGraphicsEngineVersion()
        {
            // An empty string, not null, is the fallback on error.
            var result = string.Empty;

            try
            {
                result = _graphicsEngineManager.RetrieveGraphicsEngineVersion();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        public Task<bool> ServiceInstallUserAccountingDomainConnectionCertificateAsync(Byte[] rawData)
        {
            // Static helper of LantavoUserAccountingManager2; the raw certificate bytes are passed
            // unchanged, and false stands for an error.
            return Task.Run(() => 
            {
                try
                {
                    return LantavoUserAccountingManager2.InstallCertificate(rawData);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return false;
                }
            });
        }

        public Task<bool> ServiceCheckUserAccountingDomainConnectionAsync(LantavoDomainSetting domainSetting)
        {
            // Checks domainSetting with the master secret provider of the current user accounting
            // manager; false on error.
            return Task.Run(
                () =>
                {
                    try
                    {
                        return LantavoUserAccountingManager2.CheckDomainConnection(domainSetting, UserAccountingManager.MasterSecretServerProvider);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return false;
                    }
                });
        }

        /// <summary>
        /// Gets the <see cref="LantavoConnectionState"/> for the user domain connection.
        /// </summary>
        /// <returns></returns>
        public Task<LantavoConnectionState> ServiceGetUserAccountingDomainConnectionStateAsync()
        {
            // Disconnected is reported when reading the state throws.
            return Task.Run(() =>
            {
                try
                {
                    return UserAccountingManager.ConnectionState;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return LantavoConnectionState.Disconnected;
                }
            });
        }

        /// <summary>
        /// Asynchronously authenticates an accounting item and returns a task that can return result.
        /// </summary>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public Task<LantavoAccountingItem> ServiceAuthenticateAccountingItemAsync(LantavoCredential credentials)
        {
            // Null on error.
            return Task.Run(() =>
            {
                try
                {
                    return UserAccountingManager.AccountingItemAuthenticationService.Authenticate(credentials);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Returns the <see cref="LantavoUserAccountingSetting"/>.
        /// </summary>
        /// <returns></returns>
        public Task<LantavoUserAccountingSetting> ServiceGetUserAccountingSettingAsync()
        {
            // Null on error.
            return Task.Run(() =>
            {
                try
                {
                    return UserAccountingManager.Setting;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Updates the <see cref="LantavoUserAccountingSetting"/> and returns true on success.
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public Task<bool> ServiceUpdateAccountingSettingAsync(LantavoUserAccountingSetting setting)
        {
            // Returns the manager's result; an exception counts as false.
            return Task.Run(() =>
            {
                try
                {
                    return UserAccountingManager.SaveSetting(setting);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// On an offline server without print or on error the result is an empty array; month is
        /// passed through as given, null included.
        /// </summary>
        public IEnumerable<LantavoAccountingTierInfo> ServiceGetAccountingTierInfos(DateTime? month)
        {
            IEnumerable<LantavoAccountingTierInfo> result;
            if (NotIsOfflineServerWithoutPrint(_accountingLogManager))
            {
                try
                {
                    result = _accountingLogManager.GetAccountingTierInfo(month);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Array.Empty<LantavoAccountingTierInfo>();
                }
            }
            else
            {
                return Array.Empty<LantavoAccountingTierInfo>();
            }

            return result;
        }

        /// <summary>
        /// Retrieves a collection of currently valid accounting tier entries.
        /// If there are not default entries or empty list is returned if getDefaultEntries is false.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LantavoAccountingTierEntry> ServiceGetAccountingTierEntries(bool getDefaultEntries)
        {
            // Empty on an offline server without print or on error; getDefaultEntries is passed
            // through.
            IEnumerable<LantavoAccountingTierEntry> result;
            if (NotIsOfflineServerWithoutPrint(_accountingLogManager))
            {
                try
                {
                    result = _accountingLogManager.GetAccountingTierEntries(getDefaultEntries);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Enumerable.Empty<LantavoAccountingTierEntry>();
                }
            }
            else
            {
                return Enumerable.Empty<LantavoAccountingTierEntry>();
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of accounting tier months for wich data exist.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DateTime> ServiceGetAccountingTierMonthsWithData()
        {
            IEnumerable<DateTime> result;
            // Empty on an offline server without print or on error.
            if (NotIsOfflineServerWithoutPrint(_accountingLogManager))
            {
                try
                {
                    result = _accountingLogManager.GetMonthsWithData();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Enumerable.Empty<DateTime>();
                }
            }
            else
            {
                return Enumerable.Empty<DateTime>();
            }

            return result;
        }

        /// <summary>
        /// Creates entries for a new monetary tier structure and return the result of the operations.
        /// </summary>
        /// <param name="tierChanges"></param>
        /// <returns></returns>
        public bool ServiceApplyAccountingTierChanges(LantavoAccountingTiersChanges tierChanges)
        {
            // false covers both the offline-without-print case and a failure while applying the
            // changes.
            bool result;
            if (NotIsOfflineServerWithoutPrint(_accountingLogManager))
            {
                try
                {
                    result = _accountingLogManager.ApplyTierChanges(tierChanges);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = false;
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Returns true if the accounting tier eula was approved or if the eula is not shown (because there are no data).
        /// </summary>
        public bool ServiceIsAccountingTierEulaApproved()
        {
            bool result;
            // false is also returned on an offline server without print and on error, so those
            // cases read as not approved.
            if (NotIsOfflineServerWithoutPrint(_accountingLogManager))
            {
                try
                {
                    result = _accountingLogManager.IsAccountingTierEulaApproved();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = false;
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Marks the accounting tier eula as approved and return the result.
        /// </summary>
        /// <returns></returns>
        public bool ServiceApproveAccountingTierEula()
        {
            bool result;
            // false on an offline server without print and on error.
            if (NotIsOfflineServerWithoutPrint(_accountingLogManager))
            {
                try
                {
                    result = _accountingLogManager.ApproveAccountingTierEula();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = false;
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of available scanners directly from the scanner driver or from the cache if the driver is currently busy.<br/>
        /// If an exception occurs, an empty collection is returned.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LantavoScanCommonPortable.LantavoScannerInfoNG> ServiceGetAvailableScanners()
        {
            IEnumerable<LantavoScanCommonPortable.LantavoScannerInfoNG> result;
            // Empty on an offline server without print and on error.
            if (NotIsOfflineServerWithoutPrint(_scannerManager))
            {
                try
                {
                    result = _scannerManager.AvailableScanners;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    result = Enumerable.Empty<LantavoScanCommonPortable.LantavoScannerInfoNG>();
                }
            }
            else
            {
                return Enumerable.Empty<LantavoScanCommonPortable.LantavoScannerInfoNG>();
            }

            return result;
        }

        /// <summary>
        /// Returns a default template of the given job type.
        /// </summary>
        /// <param name="jobType"></param>
        /// <returns></returns>
        public LantavoJobTemplate ServiceGetDefaultTemplate(LantavoJobTypes jobType)
        {
            LantavoJobTemplate result = null;
            try
            {
                // Null on error.
                result = _templateManager.GetDefaultTemplate(jobType);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets the template with the given Id.
        /// </summary>
        /// <param name="templateId"></param>
        /// <param name="createWorkingTemplate">
        /// Determines the creation of a new worker instance of the template. 
        /// It is used for optimzed template usage and maintenance.
        /// </param>
        /// <returns></returns>
        public LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate)
        {
            LantavoJobTemplate result = null;
            try
            {
                // The stored template is fetched first. Only when it exists and
                // createWorkingTemplate is true is a working template built from its Id and
                // returned instead. If building the working template throws, result still holds
                // the stored template, so the caller gets that one.
                result = _templateManager.GetTemplate(templateId);
                if (result != null && createWorkingTemplate)
                {
                    result = _templateManager.ConstructWorkingTemplate(result.Id);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        public bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob)
        {
            var result = false;
            try
            {
                result = _templateManager.UpdateTemplate(templateId, templateJob);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Creates a template using given <see cref="LantavoJobItem"/>.
        /// The reference pageIndex is used to set the template preview and has to be set if jobitem contains at least one page.
        /// </summary>
        /// <param name="jobItem"></param>
        /// <param name="referencePageIndex"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public Guid ServiceCreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate)
        {
            // Guid.Empty signals failure. referencePageIndex, the user SID and the privacy flag go
            // to the template manager unchanged.
            Guid result = Guid.Empty;
            try
            {
                result = _templateManager.CreateTemplate(jobItem, referencePageIndex, displayName, userSid, isPrivate);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        /// <summary>
        /// Retires the working template with the given Id.
        /// </summary>
        /// <param name="templateId"></param>
        public void ServiceRetireWorkingTemplate(Guid templateId)
        {
            try
            {
                _templateManager.RetireWorkingTemplate(templateId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceDeleteTemplate(Guid templateId)
        {
            try
            {
                _templateManager.DeleteTemplate(templateId);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceRenameTemplate(Guid templateId, string newName)
        {
            try
            {
                _templateManager.RenameTemplate(templateId, newName);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate)
        {
            try
            {
                _templateManager.SetTemplatePrivacy(templateId, isPrivate);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns the collection of template subsets calculated for the user.<br/>
        /// An empty collection is returned on error.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets()
        {
            try
            {
                // An empty sequence on error.
                return _templateManager.CalculateUserTemplateSubsetList();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return Enumerable.Empty<LantavoJobTemplateSubset>();
            }
        }

        /// <summary>
        /// Returns a task with all all notification entries.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<LantavoNotificationEntry>> ServiceGetNotificationsAsync()
        {
            // Notifications are gated on any offline type, not only the without-print one.
            if (NotIsOfflineServer())
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return _notificationManager.Presets;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<LantavoNotificationEntry>();
                    }
                });
            }

            return Task.FromResult(Enumerable.Empty<LantavoNotificationEntry>());
        }

        /// <summary>
        /// Adds or updates the specified notification entries and returns a task containing the 
        /// results of the operation. Each result consists of an operation identifier,
        /// a data record id and a status. The status is true, if the operation was successful and
        /// false otherwise.<br/>
        /// The operation identifiers are predefined, the data record id is the <see cref="LantavoListEntry{T}.Id"/>
        /// of the corresponding entry and the return value true, if the entry was successfully
        /// saved, false otherwise.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public Task<IEnumerable<(string, int, bool)>> ServiceAddUpdateNotificationsAsync(IEnumerable<LantavoNotificationEntry> entries)
        {
            // On an offline server every entry gets a (LantavoNotificationEntry, Id, false) tuple;
            // otherwise the save runs under the 45-second limit.
            if (NotIsOfflineServer())
            {
                return CreateTaskWithTimeout(Task.Run(() =>
                {
                    try
                    {
                        return _notificationManager.AddUpdatePresets(entries);

                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return Enumerable.Empty<(string, int, bool)>();
                    }
                }));
            }

            var result = new List<(string, int, bool)>();
            foreach (var entry in entries)
            {
                result.Add(("LantavoNotificationEntry", entry.Id, false));
            }

            return Task.FromResult(result as IEnumerable<(string, int, bool)>);
        }

        public void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody)
        {
            // Uses the caller's client ID; nothing is sent on an offline server or for an unknown
            // session.
            if (NotIsOfflineServer())
            {
                try
                {
                    LantavoSessionInfo currentSession;
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        _notificationManager.SendTestEmail(currentSession.ClientId, setting, id, recipient, subject, emailBody);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public void ServiceSendTestNotificationEmail(Guid id, LantavoNotificationEntry notificationEntry)
        {
            // Same gate and session lookup as the plain test mail.
            if (NotIsOfflineServer())
            {
                try
                {
                    LantavoSessionInfo currentSession;
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        _notificationManager.SendTestNotificationEmail(currentSession.ClientId, id, notificationEntry);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders()
        {
            // Empty on an offline server and on error.
            if (NotIsOfflineServer())
            {
                try
                {
                    return _notificationManager.Placeholders;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoNotificationPlaceholder>();
                }
            }

            return Enumerable.Empty<LantavoNotificationPlaceholder>();
        }

        /// <summary>
        /// Returns all placeholders for stamps.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders()
        {
            try
            {
                // Stamp placeholders are not gated by server type.
                return _stampPresetManager.Placeholders;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return Enumerable.Empty<LantavoPlaceholder>();
            }
        }

        public void ServiceMailboxRequest(LantavoMailboxRequest mailboxRequest)
        {
            // The request runs on a pool task passed to WaitNot, using the caller's client ID
            // captured beforehand. Exceptions thrown inside that task do not reach this catch.
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    LantavoSessionInfo currentSession;
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        Task.Run(() =>
                                 {
                                     _mailboxManager.MailboxRequest(mailboxRequest, currentSession.ClientId);
                                 }).WaitNot("ServiceMailboxRequest");
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Builds new LantavoMailboxInfo objects, one per stored preset, so the stored presets
        /// themselves are not returned. For each preset the module with the same MailboxTypeId
        /// supplies the type. A preset without a module is traced and left out, as is one whose
        /// CopyContentFrom returns false.
        /// </summary>
        public IEnumerable<LantavoMailboxInfo> ServiceGetMailboxes()
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    var presetsClone = new List<LantavoMailboxInfo>();
                    // ToList takes a snapshot of the presets before the loop starts.
                    foreach (var mailBox in _mailboxManager.Presets.ToList())
                    {
                        var mailboxType = _mailboxManager.AvailableMailboxModules.FirstOrDefault(x => x.MailboxTypeId == mailBox.MailboxTypeId);
                        if (mailboxType != null)
                        {
                            var mailBoxTypeEntry = new LantavoMailboxInfo(mailboxType);
                            if (mailBoxTypeEntry.CopyContentFrom(mailBox))
                            {
                                // Do not tell the password to project!. InitProjectCore expects the password to be empty
                                mailBoxTypeEntry.Password = null;
                                presetsClone.Add(mailBoxTypeEntry);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Could not find mailbox type for mailbbox type id {0}", mailBox.MailboxTypeId);
                        }
                    }

                    return presetsClone;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    // An error returns an empty array and discards the mailboxes already cloned.
                    return Array.Empty<LantavoMailboxInfo>();
                }
            }

            return Array.Empty<LantavoMailboxInfo>();
        }

        public IEnumerable<LantavoMailboxType> ServiceGetAvailableMailboxModules()
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    return _mailboxManager.AvailableMailboxModules;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return Enumerable.Empty<LantavoMailboxType>();
                }
            }

            return Enumerable.Empty<LantavoMailboxType>();
        }

        /// <summary>
        /// request, canceled and the caller's client ID go to the mailbox manager; an unknown
        /// session leaves the call without effect.
        /// </summary>
        public void ServiceMailboxAuthentication(LantavoMailboxRequest request, bool canceled)
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    LantavoSessionInfo currentSession;
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        _mailboxManager.MailboxAuthentication(request, canceled, currentSession.ClientId);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Stores the authorization code in a thread-safe collection. Is triggered periodically until project sends stop flag.
        /// </summary>
        /// <param name="requestId"><see cref="Guid"/> of authorization request.</param>
        /// <param name="authorizationCode">Authorization code. Returns null or empty, if the user canceled the authorization process.</param>
        public void ServiceDispatchAuthorizationCode(Guid requestId, string authorizationCode)
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    _mailboxManager.StoreAuthorizationCode(requestId, authorizationCode);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Adds or updates the specified mailbox information entries.
        /// </summary>
        public void ServiceAddUpdateMailboxes(IEnumerable<LantavoMailboxInfo> mailboxes)
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    // Do not call this async, because it is vital to have filled the database with mailbox information when this service returns
                    _mailboxManager.AddUpdatePresets(mailboxes);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of mailbox information based on the specified mailbox type.
        /// </summary>
        /// <param name="mailboxType"></param>
        /// <returns></returns>
        public LantavoMailboxInfo ServiceCreateMailbox(LantavoMailboxType mailboxType)
        {
            LantavoMailboxInfo result = null;
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    // The mailbox is created first, and then its UserSid is set from the caller's
                    // session. The newest authentication that has a user supplies the SID: with
                    // authentications at t1 for user U1, at t2 without a user and at t3 for user
                    // U2, U2's SID is used. A session without any user gets "-1", and if the
                    // session cannot be found, UserSid keeps whatever CreateMailbox set.
                    result = _mailboxManager.CreateMailbox(mailboxType);
                    LantavoSessionInfo currentSession;
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        if (currentSession.Authentications.Any(x => x.User != null))
                        {
                            result.UserSid = currentSession.Authentications.Where(x => x.User != null).OrderBy(x => x.Timestamp).Last().User.Sid;
                        }
                        else
                        {
                            // Local session, use SYSTEM
                            result.UserSid = "-1";
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        public void ServiceEmptyMailbox(int mailboxId)
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    _mailboxManager.EmptyMailbox(mailboxId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// mailboxId and transferId go to the mailbox manager with the caller's client ID; an
        /// unknown session leaves the call without effect.
        /// </summary>
        public void ServiceTransferMailbox(int mailboxId, Guid transferId)
        {
            if (NotIsOfflineServerWithoutPrint(_mailboxManager))
            {
                try
                {
                    LantavoSessionInfo currentSession;
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        _mailboxManager.TransferMailbox(mailboxId, transferId, currentSession.ClientId);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public void ServiceUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus)
        {
            if (NotIsOfflineServerWithoutPrint(_softwareUpdateManager))
            {
                try
                {
                    // The manager is informed first; the trace afterwards reports the version
                    // number and validity.
                    _softwareUpdateManager.UpdateVerified(updateId, verifyStatus);
                    if (verifyStatus == null)
                    {
                        LantavoTracer.TraceError("Got informed about update verification with null.");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Got informed that the update to {0} is {1}.", verifyStatus.VersionNumber, verifyStatus.Verified ? "valid" : "not valid");
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall)
        {
            if (NotIsOfflineServerWithoutPrint(_softwareUpdateManager))
            {
                try
                {
                    // The manager receives the decision before it is traced, and a declined update
                    // is logged as a warning.
                    _softwareUpdateManager.ConfirmUpdateInstall(updateId, doInstall);
                    if (doInstall)
                    {
                        LantavoTracer.TraceInfo("User confirmed update {0}.", updateId);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("User did not confirm update {0}.", updateId);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
        {
            if (NotIsOfflineServerWithoutPrint(_powerSaveManager))
            {
                try
                {
                    _powerSaveManager.ChangePrinterPowerStateRequest(printerPowerState);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        public LantavoPrinterPowerState ServiceGetPrinterPowerState()
        {
            // Undefined is the answer for an offline server without print and for an error.
            LantavoPrinterPowerState result = LantavoPrinterPowerState.Undefined;
            if (NotIsOfflineServerWithoutPrint(_powerSaveManager))
            {
                try
                {
                    result = _powerSaveManager.PrinterPowerState;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        public void ServiceSetLastActivityDateTime(DateTime lastActivityDateTime)
        {
            if (NotIsOfflineServerWithoutPrint(_powerSaveManager))
            {
                try
                {
                    _powerSaveManager.SetLastActivityDateTime(lastActivityDateTime);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// True means only that UpdateCardReaderSetting returned without throwing; mergeMode is
        /// passed unchanged.
        /// </summary>
        public Task<bool> ServiceUpdateCardReaderSettingAsync(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode)
        {
            return Task.Run(() =>
            {
                try
                {
                    _settingManager.UpdateCardReaderSetting(setting, mergeMode);
                    return true;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return false;
                }
            });
        }

        public LantavoKeyCodeData ServiceGetLicenseData()
        {
            LantavoKeyCodeData result = null;
            // License data is gated on any offline type; null on such a server and on error.
            if (NotIsOfflineServer())
            {
                try
                {
                    result = _licenseManager.LicenseData;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return result;
        }

        public void ServiceSetKeyCode(string keyCode)
        {
            if (NotIsOfflineServer())
            {
                try
                {
                    _licenseManager.UpdateLicense(keyCode);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Starts an upload of accounting or system log files to mailboxId on a pool task, keyed by
        /// requestId and the caller's client ID, and returns without waiting. Only CshtmlAccounting
        /// and CshtmlLogFiles are handled; any other category is traced as impossible and uploads
        /// nothing. Exceptions inside the task are not caught by this method.
        /// </summary>
        public void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path)
        {
            LantavoSessionInfo currentSession;
            if (NotIsOfflineServer())
            {
                try
                {
                    if (TryGetCurrentSessionInfo(out currentSession))
                    {
                        Task.Run(() =>
                                 {
                                     switch (requestedFileType)
                                     {
                                         case LantavoCustomUploadCategory.CshtmlAccounting:
                                             _logFileManager.UploadAccountingLogFilesToMailbox(requestId, currentSession.ClientId, mailboxId, path);
                                             break;

                                         case LantavoCustomUploadCategory.CshtmlLogFiles:
                                             _logFileManager.UploadSystemLogFilesToMailbox(requestId, currentSession.ClientId, mailboxId, path);
                                             break;

                                         default:
                                             LantavoTracer.TraceThisCannotHappen("Undefined file category {0}", requestedFileType);
                                             break;
                                     }
                                 });
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// Processes a <see cref="LantavoJobItem"/> by the <see cref="LantavoAccountingLogManager"/>, if necessary.
        /// </summary>
        /// <param name="jobItem"></param>
        public void ServiceScanAccounting(LantavoJobItem jobItem)
        {
            // A null jobItem and any offline server type both skip accounting without a trace.
            if (NotIsOfflineServer() && jobItem != null)
            {
                try
                {
                    // The providers are set on every job file before DoScanAccounting runs, so
                    // they are in place for it.
                    foreach (var jobFile in jobItem.JobFiles)
                    {
                        jobFile.SetProvidersRecursively(_providers);
                    }

                    _accountingLogManager.DoScanAccounting(jobItem);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }
    }
}
