using System;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Annotations;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Provides the image download service entry point for clients.
	/// </summary>
	/// <remarks>
	/// Paths for the download operations are taken from the singleton instance <see cref="ILantavoStampPresetProvider"/>.
	/// </remarks>
	public class LantavoStampImageManager : ILantavoStampImageManager
	{
		/// <summary>
		/// Singleton storing the images to download.
		/// </summary>
		private readonly ILantavoStampPresetProvider _imagePresetProvider;

		/// <summary>
		/// Service manager of the file transfer service.
		/// </summary>
		private readonly ILantavoFileTransferManager _fileTransferManager;

		[Inject]
		public LantavoStampImageManager([NotNull] ILantavoStampPresetProvider imagePresetProvider, [NotNull] ILantavoFileTransferManager fileTransferManager)
		{
			_imagePresetProvider = imagePresetProvider ?? throw new ArgumentNullException(nameof(imagePresetProvider));
			_fileTransferManager = fileTransferManager ?? throw new ArgumentNullException(nameof(fileTransferManager));
		}

		/// <summary>
		/// Requests a download of a stamp image to the specified client.
		/// </summary>
		/// <param name="clientId">Id of the interaction client</param>
		/// <param name="customId">Interaction id of the request to enable response mapping</param>
		/// <param name="image">Stamp image descriptor of the source of the download</param>
		/// <returns>true if requested download is available, false otherwise</returns>
		public Boolean RequestImageDownload(Guid clientId, Guid? customId, LantavoImageEntry image)
		{
			if (image == null)
			{
				throw new ArgumentNullException(nameof(image));
			}

			// A missing file is reported as false and no transfer starts; a null path result would
			// make File.Exists return false.
			String imagePath = _imagePresetProvider.ResolveImagePath(image.RelativeFileName);

			Boolean imageExists = File.Exists(imagePath);
			if (imageExists)
			{
				var fileInfo = new LantavoFileInfo(imagePath);
				// The download is started asynchronously through the file transfer service; the
				// return value only reports that the file existed at this moment.
				_fileTransferManager.InitiateFileInteraction(clientId, customId, LantavoInteractionCategory.ImagePresetDownload, fileInfo, null, null);
			}

			return imageExists;
		}
	}
}
