using De.Lantavo.Common.Model;
using System;
using System.ServiceModel;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages the communication with the respective graphics engine component.
    /// </summary>
    public interface ILantavoGraphicsEngineManager
    {
        /// <summary>
        /// Begins sending the graphics engine to the client; customId is passed back with the
        /// result.
        /// </summary>
        void InitiateGraphicsEngineUpload(Guid clientId, Guid? customId);

        /// <summary>
        /// Retrieves the graphics engine version.
        /// </summary>
        string RetrieveGraphicsEngineVersion();
        /// <summary>
        /// Must run before the engine version is requested.
        /// </summary>
        void Initialize();
    }
}
