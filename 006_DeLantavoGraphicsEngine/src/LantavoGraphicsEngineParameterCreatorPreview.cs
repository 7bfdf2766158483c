namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 Creates the setup of what a preview or histogram applies to the page it reads.
	/// </summary>
	public static class LantavoGraphicsEngineParameterCreatorPreview
	{
		/// <summary>
		///	 The filtering of a read page: the colour management of a raster file and, for preview
		///	 tiles, the print quality filters and the stamp the print would get.
		/// </summary>
		/// <param name="commandParameter">The parameter of the preview or histogram.</param>
		/// <returns>The setup; empty when nothing is applied.</returns>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		public static string CreateFilteringGffString(LantavoGffCommandParameterExtended commandParameter)
		{
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			string setup = string.Empty;
			bool isRaster = commandParameter.FileType == LantavoFileType.Image || commandParameter.FileType == LantavoFileType.Scan;
			if (isRaster && commandParameter.IccContainer != null && commandParameter.IccContainer.UseIcc)
			{
				setup += LantavoGraphicsEngineParameterConverter.GetIccParameterForRaster(commandParameter.IccContainer);
			}

			var tiles = commandParameter as LantavoGffCommandParameterPreviewTiles;
			if (tiles != null)
			{
				if (tiles.PrintQualitySetting != null)
				{
					setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting(tiles.PrintQualitySetting, false, tiles.ColorMode);
				}

				if (tiles.StampSetting != null)
				{
					setup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(tiles.StampSetting, tiles.Rectangle, tiles.Scaling, LantavoRotation.Degree000, tiles.ColorMode, tiles.StampExtraOffset);
				}
			}

			return setup;
		}
	}
}
