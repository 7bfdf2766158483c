namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 The parameter of a scan: the scanner, its setting and the file the scan is written to.
	/// </summary>
	public class LantavoGffCommandParameterScan : LantavoGffCommandParameter
	{
		/// <summary>
		///	 Initializes the parameter.
		/// </summary>
		/// <param name="priority">The priority of the command.</param>
		/// <param name="scannerSetting">The setting the scan is run with.</param>
		/// <param name="scannerInfo">The scanner.</param>
		/// <param name="outputFileName">The file the scan is written to.</param>
		/// <param name="tag">An object the caller identifies the command by.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		/// <param name="dataReceivedEventHandler">The handler of the scanned rows.</param>
		/// <param name="dataInitEventHandler">The handler of the format of the rows.</param>
		/// <param name="isMainScan">Whether it is the main scan; otherwise a preview scan.</param>
		/// <param name="isFollowUpScan">Whether the scan follows an earlier scan of the same sheet.</param>
		public LantavoGffCommandParameterScan(LantavoGffCommandPriority priority, LantavoScannerSetting scannerSetting, LantavoScannerInfo scannerInfo, string outputFileName, object tag,
											  EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler,
											  EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler, bool isMainScan, bool isFollowUpScan)
			: base(priority, null, tag)
		{
			ScannerSetting = scannerSetting;
			ScannerInfo = scannerInfo;
			OutputFileName = outputFileName;
			ProgressEventHandler = progressEventHandler;
			DataReceivedEventHandler = dataReceivedEventHandler;
			DataInitEventHandler = dataInitEventHandler;
			IsMainScan = isMainScan;
			IsFollowUpScan = isFollowUpScan;
		}

		/// <summary>
		///	 The kind of the command.
		/// </summary>
		public override LantavoGffCommandType CommandType => LantavoGffCommandType.Scan;

		/// <summary>
		///	 The setting the scan is run with.
		/// </summary>
		public LantavoScannerSetting ScannerSetting { get; private set; }

		/// <summary>
		///	 The scanner.
		/// </summary>
		public LantavoScannerInfo ScannerInfo { get; private set; }

		/// <summary>
		///	 The file the scan is written to.
		/// </summary>
		public string OutputFileName { get; private set; }

		/// <summary>
		///	 The handler of the scanned rows.
		/// </summary>
		public EventHandler<LantavoGraphicDataReceivedEventArgs> DataReceivedEventHandler { get; private set; }

		/// <summary>
		///	 The handler of the format of the rows.
		/// </summary>
		public EventHandler<LantavoGraphicDataInitEventArgs> DataInitEventHandler { get; private set; }

		/// <summary>
		///	 Whether it is the main scan.
		/// </summary>
		public bool IsMainScan { get; private set; }

		/// <summary>
		///	 Whether the scan follows an earlier scan of the same sheet.
		/// </summary>
		public bool IsFollowUpScan { get; private set; }
	}
}
