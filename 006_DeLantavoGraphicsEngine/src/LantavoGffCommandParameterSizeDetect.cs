namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of the size detection of a file.
	/// </summary>
	public class LantavoGffCommandParameterSizeDetect : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="inputFile">The file that is examined.</param>
		/// <param name="doExtendedDetection">Whether every page is examined in detail (stored files); otherwise the engine may stop early.</param>
		/// <param name="doDetectColor">Whether the colour of the pages is detected.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="sizeDetectInitEventHandler">The handler of the first result (the file type and page count).</param>
		/// <param name="sizeDetectFinishedEventHandler">The handler of the final result.</param>
		/// <param name="sizeDetectPageFinishedEventHandler">The handler of each page found.</param>
		public LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority priority, string inputFile, bool doExtendedDetection, bool doDetectColor, object tag, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
			: base(priority, inputFile, tag)
		{
			DoExtendedDetection = doExtendedDetection;
			DoDetectColor = doDetectColor;
			SizeDetectInitEventHandler = sizeDetectInitEventHandler;
			SizeDetectFinishedEventHandler = sizeDetectFinishedEventHandler;
			SizeDetectPageFinishedEventHandler = sizeDetectPageFinishedEventHandler;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.SizeDetect;

		/// <summary>
		///	 Whether every page is examined in detail.
		/// </summary>
		public bool DoExtendedDetection { get; private set; }

		/// <summary>
		///	 Whether the colour of the pages is detected.
		/// </summary>
		public bool DoDetectColor { get; private set; }

		/// <summary>
		///	 The handler of the first result.
		/// </summary>
		public EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectInitEventHandler { get; private set; }

		/// <summary>
		///	 The handler of the final result.
		/// </summary>
		public EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectFinishedEventHandler { get; private set; }

		/// <summary>
		///	 The handler of each page found.
		/// </summary>
		public EventHandler<LantavoPageDetailDetectEventArgs> SizeDetectPageFinishedEventHandler { get; private set; }
	}
}
