namespace De.Lantavo.Server
{
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Sends stamp images to the clients.
    /// </summary>
    public interface ILantavoStampImageManager
    {
        /// <summary>
        /// Starts the download of a stamp image to the client; false if the image file does not exist.
        /// </summary>
        /// <param name="clientId">The client that receives the image.</param>
        /// <param name="customId">The id the client gave its request.</param>
        /// <param name="image">The image entry of the stamp.</param>
        bool RequestImageDownload(Guid clientId, Guid? customId, LantavoImageEntry image);
    }
}
