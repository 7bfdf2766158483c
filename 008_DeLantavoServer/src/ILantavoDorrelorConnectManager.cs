namespace De.Lantavo.Server
{
    /// <summary>
    /// Decides whether data is sent through Dorrelor Connect, and sends it.
    /// </summary>
    public interface ILantavoDorrelorConnectManager
    {
        /// <summary>
        /// When false, UploadData has nowhere to send the payload.
        /// </summary>
        bool UseDorrelorConnect { get; }

        /// <summary>
        /// Sends the payload text.
        /// </summary>
        void UploadData(string payload);
    }
}
