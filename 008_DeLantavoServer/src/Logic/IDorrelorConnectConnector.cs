namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Threading.Tasks;
    using De.Lantavo.Client.Common.Controllers;

    /// <summary>
    /// The link of one device (its PSN) to DORRELOR Connect.
    /// </summary>
    public interface IDorrelorConnectConnector : IDisposable
    {
        /// <summary>
        /// Gets the key code DORRELOR Connect wants, or null when it wants none.
        /// </summary>
        string DesiredKeyCode { get; }

        /// <summary>
        /// Occurs when DORRELOR Connect wants another key code.
        /// </summary>
        event EventHandler<DesiredKeyCodeChangedEventArgs> DesiredKeyCodeChanged;

        /// <summary>
        /// Sends a JSON payload; gives whether it was sent.
        /// </summary>
        /// <param name="payload">The payload.</param>
        Task<bool> UploadData(string payload);

        /// <summary>
        /// Reports the key code (with the PSN and the version) in the device twin; gives whether it succeeded.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        Task<bool> SetDeviceTwin(string keyCode);
    }
}
