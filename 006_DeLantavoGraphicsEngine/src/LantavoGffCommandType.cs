namespace De.Lantavo.GraphicsEngine
{
	/// <summary>
	///	 The kind of a graphics engine command.
	/// </summary>
	public enum LantavoGffCommandType
	{
		/// <summary>
		///	 Size detection of a file.
		/// </summary>
		SizeDetect,

		/// <summary>
		///	 Printing of a print task.
		/// </summary>
		Print,

		/// <summary>
		///	 Printing of a separator sheet.
		/// </summary>
		SeparatorSheet,

		/// <summary>
		///	 Splitting a multipage PostScript or PDF file into pages.
		/// </summary>
		MultipagePsSeparation,

		/// <summary>
		///	 A histogram of a page.
		/// </summary>
		Histogram,

		/// <summary>
		///	 A preview of a page (also as tiles).
		/// </summary>
		Preview,

		/// <summary>
		///	 Dithering of a print object.
		/// </summary>
		Dither,

		/// <summary>
		///	 A scan from the scanner.
		/// </summary>
		Scan,

		/// <summary>
		///	 The processing of a scanned file into its output file.
		/// </summary>
		ScanProcessing,
	}
}
