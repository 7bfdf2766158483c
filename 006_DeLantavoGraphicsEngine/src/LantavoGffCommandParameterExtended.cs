namespace De.Lantavo.GraphicsEngine
{
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The base of the parameters of the commands that read one page of a file (histogram, preview,
	///	 preview tiles): what is read, where, at which resolution and with which settings.
	/// </summary>
	public abstract class LantavoGffCommandParameterExtended : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="inputFile">The file that is read.</param>
		/// <param name="fileType">The type of the file.</param>
		/// <param name="imageDataFormat">The format of a raster file.</param>
		/// <param name="pageIndex">The index of the page that is read.</param>
		/// <param name="rectangle">The part of the page that is read; an empty rectangle reads all of it.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="resolution">The resolution the page is read at.</param>
		protected LantavoGffCommandParameterExtended(LantavoGffCommandPriority priority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat,
													 int pageIndex, LantavoMillimeterRectangle rectangle, object tag, LantavoResolution resolution)
			: base(priority, inputFile, tag)
		{
			FileType = fileType;
			ImageDataFormat = imageDataFormat;
			PageIndex = pageIndex;
			Rectangle = rectangle;
			Resolution = resolution;
		}

		/// <summary>
		///	 The type of the file.
		/// </summary>
		public LantavoFileType FileType { get; private set; }

		/// <summary>
		///	 The format of a raster file.
		/// </summary>
		public LantavoImageDataFormat ImageDataFormat { get; private set; }

		/// <summary>
		///	 The index of the page that is read.
		/// </summary>
		public int PageIndex { get; private set; }

		/// <summary>
		///	 The part of the page that is read.
		/// </summary>
		public LantavoMillimeterRectangle Rectangle { get; private set; }

		/// <summary>
		///	 The resolution the page is read at.
		/// </summary>
		public LantavoResolution Resolution { get; private set; }

		/// <summary>
		///	 The colour mode the page is read in.
		/// </summary>
		public LantavoColorMode ColorMode { get; protected set; }

		/// <summary>
		///	 The colour space of the result.
		/// </summary>
		public LantavoColorManagementColorSpace ColorSpace { get; protected set; }

		/// <summary>
		///	 The colour management; null for none.
		/// </summary>
		public LantavoIccContainer IccContainer { get; protected set; }

		/// <summary>
		///	 The system wide settings of how files are read; null for the defaults.
		/// </summary>
		public LantavoFileFormatSetting FileFormatSetting { get; protected set; }

		/// <summary>
		///	 How PostScript and PDF are rendered; null for the engine's defaults.
		/// </summary>
		public LantavoPsSetting PsSetting { get; protected set; }

		/// <summary>
		///	 How HP-GL is read; null for the defaults.
		/// </summary>
		public LantavoHpglSetting HpglSetting { get; protected set; }

		/// <summary>
		///	 The name of the engine's cache of an earlier pass over the same file; empty for none.
		/// </summary>
		public string ScanPassCache { get; protected set; }
	}
}
