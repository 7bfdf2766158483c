using De.Lantavo.Common;
using System;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Hands update packages to the update client for verification and installation, and tells it to
    /// shut the system down.
    /// </summary>
    public interface ILantavoSoftwareUpdateManager
    {
        /// <summary>
        /// Prepares the manager; call it once before the update packages are handled.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Passes the verification status of the update package with this id on to the client the
        /// package came from.
        /// </summary>
        void UpdateVerified(Guid id, LantavoUpdatePackageStatus verifyStatus);

        /// <summary>
        /// Installs the update package with this id (doInstall true) or deletes it.
        /// </summary>
        void ConfirmUpdateInstall(Guid id, bool doInstall);

        /// <summary>
        /// Keeps the update package a client sent and asks the update client to verify it.
        /// </summary>
        void ReceivedUpdateForVerification(Guid id, Guid clientId, string updatePackageLocation);

        /// <summary>
        /// Tells the clients and the update client that the server shuts down.
        /// </summary>
        void TriggerShutdown();

        /// <summary>
        /// Gives the full path of a file name in the update repository.
        /// </summary>
        string CombinePathWithFileName(string fileNamePath);
    }
}
