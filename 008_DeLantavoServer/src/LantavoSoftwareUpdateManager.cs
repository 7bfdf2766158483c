using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using System.Threading;
using System.IO;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This Manager holds funtionality concerning updates.
    /// </summary>
    public class LantavoSoftwareUpdateManager : ILantavoSoftwareUpdateManager, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// This should communicate back to the update client after it triggered a update on this client.
        /// </summary>
        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;

        /// <summary>
        /// Is used to inform other clients about the restart of the server.
        /// </summary>
        private readonly ILantavoSessionManager _sessionManager;

        /// <summary>
        /// The Id of the assigned update client.
        /// </summary>
        private Guid UpdateClientId => _callbackManager.GetClientIds(LantavoClientTypes.UpdateClient).FirstOrDefault();

        /// <summary>
        /// The repository from settings.
        /// </summary>
        private readonly String _updateRepositoryPath;

        /// <summary>
        /// Contains all currently verified update packages.
        /// </summary>
        /// <remarks>
        /// <list>
        /// <item>Key: Unique ID of the update package.</item>
        /// <item>Value: Tuple - Id of update client that the package comes from, local path for the update package.</item>
        /// </list>
        /// </remarks>
        private readonly Dictionary<Guid, Tuple<Guid, String>> _updatePackages = new Dictionary<Guid, Tuple<Guid, String>>();

        /// <summary>
        /// Protects the update packages, because multiple threads can access them.
        /// </summary>
        private ReaderWriterLockSlim _pendingHandlersLock;

        /// <summary>
        /// Tells if this object is already disposed.
        /// </summary>
        private Boolean _disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Tells if the manager is initialized.
        /// </summary>
        public Boolean Initialized { get; private set; }

        #endregion

        #region Ctor's

        /// <summary>
        /// Update packages are tracked under a lock that only exists after Initialize; the public
        /// methods other than TriggerShutdown require it.
        /// </summary>
        [Inject]
        public LantavoSoftwareUpdateManager(ILantavoCallbackManager<ILantavoServiceCallback> callbackManager, ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
        {
            if (settingManager == null)
            {
                throw new ArgumentNullException(nameof(settingManager));
            }

            _callbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));

            _updateRepositoryPath = settingManager.ServerSetting.UpdateRepository;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the Manager.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonAlreadyInitialized.ExceptionFormat(GetType().FullName));
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            _pendingHandlersLock = new ReaderWriterLockSlim();

            Initialized = true;
        }

        /// <summary>
        /// This is a callback of the server after we received a hash and send it to callback.
        /// </summary>
        /// <param name="id">
        /// The Id of an update package/file which should be verified.
        /// </param>
        /// <param name="verifyStatus">
        /// Verification status of an update package/file.
        /// </param>
        public void UpdateVerified(Guid id, LantavoUpdatePackageStatus verifyStatus)
        {
            if (verifyStatus == null)
            {
                throw new ArgumentNullException(nameof(verifyStatus));
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // For an unknown package id, Guid.Empty is passed to Execute as the target client.
            Guid responseId = Guid.Empty;

            _pendingHandlersLock.EnterReadLock();

            try
            {
                if (_updatePackages.TryGetValue(id, out Tuple<Guid, String> updatePackage))
                {
                    responseId = updatePackage.Item1;
                }
            }
            finally
            {
                _pendingHandlersLock.ExitReadLock();
            }

            void UpdateVerifiedInner(ILantavoServiceCallback service)
            {
                service.ServiceCallbackNotifyUpdatePackageStatus(id, verifyStatus);
            }

            _callbackManager.Execute(responseId, UpdateVerifiedInner);
        }

        /// <summary>
        /// Is called by the user to confirm or decline the installation of an update.
        /// </summary>
        /// <param name="id">
        /// The unique ID of an update package/file the user got requested.
        /// </param>
        /// <param name="doInstall">
        /// Confirms or declines the installation of an update package/file.
        /// </param>
        public void ConfirmUpdateInstall(Guid id, Boolean doInstall)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            if (doInstall)
            {
                // Other clients are told about the shutdown before the update client is triggered;
                // a failure in triggering is only traced.
                _sessionManager.InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason.ConfirmationDialogUpdateApplication);
                try
                {
                    Guid updateClientId = UpdateClientId;
                    _callbackManager.Execute(updateClientId, service => { service.ServiceCallbackTriggerUpdate(id); });
                    LantavoTracer.TraceInfo("Executed \"service.ServiceCallbackTriggerUpdate()\" for client {0}.", updateClientId);
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                }
            }
            else
            {
                // Deleting a file under a read lock does not change the dictionary, whose entry
                // stays in place after the file is gone.
                _pendingHandlersLock.EnterReadLock();

                try
                {
                    // Delete all update files that exist.
                    if (_updatePackages.TryGetValue(id, out Tuple<Guid, String> updatePackage))
                    {
                        File.Delete(updatePackage.Item2);
                        LantavoTracer.TraceInfo("Deleted the update file {0}, because user did not confirm the update.", updatePackage.Item2);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                finally
                {
                    _pendingHandlersLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// This is called by the client, when he identifies a valid update.
        /// </summary>
        /// <param name="id">
        /// The unique ID of the update package/file which has been received.
        /// </param>
        /// <param name="clientId">
        /// The Client Id of the client that the update package comes from.
        /// </param>
        /// <param name="updatePackageLocation">
        /// Where the update package is located/stored at. 
        /// </param>
        public void ReceivedUpdateForVerification(Guid id, Guid clientId, String updatePackageLocation)
        {
            if (updatePackageLocation == null)
            {
                throw new ArgumentNullException(nameof(updatePackageLocation));
            }
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            try
            {
                // A repeated id overwrites the earlier client and path.
                _pendingHandlersLock.EnterWriteLock();

                try
                {
                    _updatePackages[id] = new Tuple<Guid, String>(clientId, updatePackageLocation);
                }
                finally
                {
                    _pendingHandlersLock.ExitWriteLock();
                }

                // The verification callback runs in the background, and exceptions thrown inside
                // this task are not caught by the surrounding catch. When no update client is
                // connected, the request goes back to the sending client.
                Task.Run(() =>
                {
                    void ReceivedUpdateInner(ILantavoServiceCallback service)
                    {
                        service.ServiceCallbackVerifyUpdate(id, updatePackageLocation);
                    }

                    Guid updateClientId = UpdateClientId;
                    if (updateClientId == Guid.Empty)
                    {
                        updateClientId = clientId;
                    }

                    _callbackManager.Execute(updateClientId, ReceivedUpdateInner);
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// This is used on the UWQ4+ to quit the server.
        /// </summary>
        public void TriggerShutdown()
        {
            // Works without Initialize. With no update client connected, UpdateClientId is
            // Guid.Empty.
            _sessionManager.InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason.ShutdownApplication);
            _callbackManager.Execute(UpdateClientId, service => { service.ServiceCallbackTriggerShutdown(); });
        }

        public String CombinePathWithFileName(String fileNamePath)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }
            // Resolves a name relative to the update repository path read from settings at
            // construction.
            return _updateRepositoryPath.CombinePathWithFileName(fileNamePath);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Release Memory that was created through this object.
        /// </summary>
        /// <param name="disposing">true if called manually and not by garbage collector, false otherwise</param>
        private void Dispose(Boolean disposing)
        {
            // Repeated calls are harmless; the lock is released only on explicit disposal.
            if (!_disposed)
            {
                if (disposing && _pendingHandlersLock != null)
                {
                    _pendingHandlersLock.Dispose();
                    _pendingHandlersLock = null;
                }
                _disposed = true;
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion
}
