namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of the histogram of a page.
	/// </summary>
	public class LantavoGffCommandParameterHistogram : LantavoGffCommandParameterExtended
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="inputFile">The file that is read.</param>
		/// <param name="fileType">The type of the file.</param>
		/// <param name="imageDataFormat">The format of a raster file.</param>
		/// <param name="pageIndex">The index of the page.</param>
		/// <param name="rectangle">The part of the page that is read.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="resolution">The resolution the page is read at.</param>
		/// <param name="colorSpace">The colour space of the histogram (Rgb or CieLab).</param>
		/// <param name="iccContainer">The colour management; null for none.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		public LantavoGffCommandParameterHistogram(LantavoGffCommandPriority priority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, LantavoResolution resolution, LantavoColorManagementColorSpace colorSpace, LantavoIccContainer iccContainer, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
			: base(priority, inputFile, fileType, imageDataFormat, pageIndex, rectangle, tag, resolution)
		{
			ColorSpace = colorSpace;
			IccContainer = iccContainer;
			ProgressEventHandler = progressEventHandler;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.Histogram;
	}
}
