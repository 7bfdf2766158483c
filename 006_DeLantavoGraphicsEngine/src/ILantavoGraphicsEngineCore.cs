namespace De.Lantavo.GraphicsEngine
{
	using System;
	using De.Lantavo.Common.Model;

	/// <summary>
	///	 A loaded graphics engine: the calls the worker runs its commands with.
	/// </summary>
	public interface ILantavoGraphicsEngineCore : IDisposable
	{
		/// <summary>
		///	 Raised when the scanner reports its status.
		/// </summary>
		event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

		/// <summary>
		///	 Prints a print task to its printer.
		/// </summary>
		LantavoPrinterReturnInfo RunGraphicsEnginePrint(LantavoGffCommandParameterPrint commandParameter, EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Prints a separator sheet.
		/// </summary>
		void RunGraphicsEngineSeparatorSheet(LantavoGffCommandParameterSeparatorSheet commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Runs a call whose output is a preview.
		/// </summary>
		void RunGraphicsEngineCallWithPreview(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Runs a call.
		/// </summary>
		void RunGraphicsEngineCall(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Splits a PostScript or PDF file into one file per page.
		/// </summary>
		void RunGraphicsEngineCallMultipagePs(LantavoPrintObject printObject, LantavoIccContainer iccContainer, LantavoGffCommandParameterMultipagePsSeparation commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler);

		/// <summary>
		///	 Counts the colours of a page.
		/// </summary>
		LantavoHistogram CreateHistogram(LantavoGffCommandParameterHistogram commandParameterHistogram, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Writes a preview of a page.
		/// </summary>
		void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Writes a preview of a page and streams its rows.
		/// </summary>
		void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler);

		/// <summary>
		///	 Writes the tiles of a preview of a page.
		/// </summary>
		void CreatePreviewByFile(LantavoGffCommandParameterPreviewTiles commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Detects the type, pages and sizes of a file.
		/// </summary>
		LantavoFileDetail GetFileDetail(LantavoGffCommandParameterSizeDetect commandParameterSizeDetect, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler);

		/// <summary>
		///	 Scans a sheet.
		/// </summary>
		void RunGraphicsEngineScan(LantavoGffCommandParameterScan commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler);

		/// <summary>
		///	 Sets the scanner up.
		/// </summary>
		void RunInitScanner(LantavoScannerInfo scannerInfo);

		/// <summary>
		///	 Updates the scanner's mechanics setup.
		/// </summary>
		void RunUpdateScanner(LantavoScannerInfo scannerInfo, string additionalJobParameter);

		/// <summary>
		///	 Moves the scanner back to its home position.
		/// </summary>
		void RunResetScanner();

		/// <summary>
		///	 Stops the scanner.
		/// </summary>
		void RunStopScanner();

		/// <summary>
		///	 Normalizes the scanner's light.
		/// </summary>
		void RunLightNormalization();

		/// <summary>
		///	 Processes a scanned file into its output file.
		/// </summary>
		void DoScanPostProcessing(LantavoGffCommandParameterScanProcessing commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Dithers a print object.
		/// </summary>
		void DoDithering(LantavoGffCommandParameterDither commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

		/// <summary>
		///	 Interrupts the call that is running.
		/// </summary>
		void InterruptCurrentAction();
	}
}
