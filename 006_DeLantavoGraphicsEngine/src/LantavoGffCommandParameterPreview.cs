namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of the preview of a page, written to a file.
	/// </summary>
	public class LantavoGffCommandParameterPreview : LantavoGffCommandParameterExtended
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
		/// <param name="previewWidth">The largest width of the preview in pixels; -1 keeps the size.</param>
		/// <param name="previewHeight">The largest height of the preview in pixels; -1 keeps the size.</param>
		/// <param name="outputFile">The file the preview is written to.</param>
		/// <param name="resolution">The resolution the page is read at.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		/// <param name="pageSizeMMWithoutEdging">The size of the page without its edging; null when not known.</param>
		public LantavoGffCommandParameterPreview(LantavoGffCommandPriority priority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, long previewWidth, long previewHeight, string outputFile, LantavoResolution resolution, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, LantavoMillimeterSize pageSizeMMWithoutEdging = null)
			: base(priority, inputFile, fileType, imageDataFormat, pageIndex, rectangle, tag, resolution)
		{
			PreviewWidth = previewWidth;
			PreviewHeight = previewHeight;
			OutputFile = outputFile;
			ProgressEventHandler = progressEventHandler;
			PageSizeMMWithoutEdging = pageSizeMMWithoutEdging;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.Preview;

		/// <summary>
		///	 The largest width of the preview in pixels; -1 keeps the size.
		/// </summary>
		public long PreviewWidth { get; private set; }

		/// <summary>
		///	 The largest height of the preview in pixels; -1 keeps the size.
		/// </summary>
		public long PreviewHeight { get; private set; }

		/// <summary>
		///	 The file the preview is written to.
		/// </summary>
		public string OutputFile { get; private set; }

		/// <summary>
		///	 The size of the page without its edging.
		/// </summary>
		public LantavoMillimeterSize PageSizeMMWithoutEdging { get; private set; }
	}
}
