namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using De.Lantavo.Common;
	using De.Lantavo.Common.Model;
	using global::Lantavo.Stubs.Gff;

	/// <summary>
	///	 The managed side of the graphics engine ("GFF"): loads one engine instance and hands it the setup
	///	 strings and callbacks of each call, turning its results into the model.
	/// </summary>
	public class LantavoManagedGffWrapper : IDisposable
	{
		private readonly string _graphicsEngineDirectory;
		private readonly string _graphicsEngineDataDirectory;
		private readonly string _graphicsEngineDebugPath;
		private readonly bool _verboseMode;
		private GffEngine _engine;
		private bool _disposed;

		/// <summary>
		///	 Initializes the wrapper; the engine is loaded by <see cref="LoadGraphicsEngine"/>.
		/// </summary>
		/// <param name="graphicsEngineDirectory">Full graphics engine directory name</param>
		/// <param name="graphicsEngineDataDirectory">Full graphics engine data directory name</param>
		/// <param name="graphicsEngineDebugPath">The directory of the engine's call logs; NULL for the temp directory, empty for none.</param>
		/// <param name="verboseMode">TRUE if engine is running in verbose mode; otherwise FALSE</param>
		public LantavoManagedGffWrapper(string graphicsEngineDirectory, string graphicsEngineDataDirectory, string graphicsEngineDebugPath, bool verboseMode)
		{
			_graphicsEngineDirectory = graphicsEngineDirectory;
			_graphicsEngineDataDirectory = graphicsEngineDataDirectory;
			_graphicsEngineDebugPath = graphicsEngineDebugPath;
			_verboseMode = verboseMode;
		}

		/// <summary>
		///	 Raised when the scanner reports its status.
		/// </summary>
		public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

		/// <summary>
		///	 Loads the engine.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine could not be loaded</exception>
		protected void LoadGraphicsEngine()
		{
			try
			{
				_engine = new GffEngine(_graphicsEngineDirectory, _graphicsEngineDataDirectory, _graphicsEngineDebugPath, _verboseMode);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
				throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("Loading the graphics engine from {0} failed: {1}", _graphicsEngineDirectory, ex.Message));
			}

			_engine.ScannerStatus += (firmwareVersion, serialNumber) =>
				ScannerStatusReceived?.Invoke(this, new LantavoScannerStatusEventArgs(new LantavoScannerStatus { FirmwareVersion = firmwareVersion, SerialNumber = serialNumber }));
		}

		/// <summary>
		///	 Interrupts the call that is running; it fails after its current step.
		/// </summary>
		public void InterruptCurrentAction()
		{
			Engine.Interrupt();
		}

		/// <summary>
		///	 Prints the print objects of a task on one sheet to the printer.
		/// </summary>
		/// <returns>Whether the call succeeded.</returns>
		protected bool EngineCallPrint(LantavoGffCommandParameterPrint commandParameter, LantavoPrinterReturnInfo printerReturnInfo, EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			var entries = LantavoGraphicsEngineSetupCreatorPrint.GetPrintSetupInput(commandParameter.PrintTask)
				.Select(setup => new LantavoCommandParameterPrintEntry(setup.Value, setup.Key))
				.Select(entry => new GffPrintEntry
				{
					// A debug border line frames each print object on the sheet.
					InputSetup = entry.InputSetup + (commandParameter.AddDebugBorderline ? " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("frame") : string.Empty),
					X = entry.PrintPosition.Left,
					Y = entry.PrintPosition.Top,
					Id = entry.PrintObjectId,
				})
				.ToList();
			string output = LantavoGraphicsEngineSetupCreatorPrint.GetPrintSetupOutput(commandParameter.Printer, commandParameter.PrintTask.PrintObjects.First(), string.Empty, commandParameter.PrintModeSetup);
			var callbacks = CreateCallbacks(commandParameter, progressEventHandler);
			callbacks.Printed = id => costTrackingEventHandler?.Invoke(this, new LantavoCostTrackingEventArgs(new LantavoCostTrackingData(), id));
			return Finish(commandParameter, Engine.Print(entries, output, callbacks));
		}

		/// <summary>
		///	 Runs a call with progress.
		/// </summary>
		/// <returns>Whether the call succeeded.</returns>
		protected bool EngineCallProgress(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			return Finish(commandParameter, Engine.Call(engineCallin, engineCallout, CreateCallbacks(commandParameter, progressEventHandler)));
		}

		/// <summary>
		///	 Runs a call with progress and streams the rows of its result.
		/// </summary>
		/// <param name="engineCallin">The input setup.</param>
		/// <param name="engineCallout">The output setup.</param>
		/// <param name="commandParameter">The parameter of the command.</param>
		/// <param name="progressEventHandler">The handler of the progress.</param>
		/// <param name="dataWidth">The bits a pixel of the streamed rows (24 for RGB, 8 for grey).</param>
		/// <param name="dataReceivedEventHandler">The handler of the rows.</param>
		/// <param name="dataInitEventHandler">The handler of the format of the rows.</param>
		/// <returns>Whether the call succeeded.</returns>
		protected bool EngineCallProgressData(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
											  uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
		{
			var callbacks = CreateCallbacks(commandParameter, progressEventHandler);
			AddDataCallbacks(callbacks, dataWidth, dataReceivedEventHandler, dataInitEventHandler);
			return Finish(commandParameter, Engine.Call(engineCallin, engineCallout, callbacks));
		}

		/// <summary>
		///	 Splits a PostScript or PDF file into page files; the engine calls back through the function
		///	 pointer that fills the setup's placeholder {0}.
		/// </summary>
		/// <returns>Whether the call succeeded.</returns>
		protected bool EngineCallProcessMultipagePs(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler)
		{
			GffPageFinishedCallback pageFinished = (pageFile, pageIndex) => multipagePsEventHandler?.Invoke(this, new LantavoMultipagePsEventArgs(pageFile, pageIndex));
			IntPtr pointer = Marshal.GetFunctionPointerForDelegate(pageFinished);
			try
			{
				string setup = engineCallin.Replace("{0}", pointer.ToInt64().ToString(System.Globalization.CultureInfo.InvariantCulture));
				return Finish(commandParameter, Engine.Call(setup, engineCallout, CreateCallbacks(commandParameter, progressEventHandler)));
			}
			finally
			{
				GC.KeepAlive(pageFinished);
			}
		}

		/// <summary>
		///	 Detects the type, pages and sizes of a file.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine could not read the file</exception>
		protected LantavoFileDetail EngineCallGetFileDetails(LantavoGffCommandParameterSizeDetect commandParameter, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
		{
			var fileDetail = new LantavoFileDetail
			{
				OriginalFileName = Path.GetFileName(commandParameter.InputFile),
				FilePoolFileName = commandParameter.InputFile,
			};
			string setup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("in", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", commandParameter.InputFile)) +
						   LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
							   "detect",
							   LantavoGraphicsEngineParameterCreator.CreateParameterString("extended", commandParameter.DoExtendedDetection) +
							   LantavoGraphicsEngineParameterCreator.CreateParameterString("color", commandParameter.DoDetectColor));
			GffFileInfo found = Engine.Detect(
				setup,
				file =>
				{
					SetFileType(fileDetail, file.Type);
					fileDetail.TotalNumberOfPages = file.Pages.Count;
					fileDetail.FileSizeInBytes = new FileInfo(commandParameter.InputFile).Length;
					fileDetail.FilePoolFileLastModified = File.GetLastWriteTimeUtc(commandParameter.InputFile);
					sizeDetectInitEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(fileDetail, commandParameter.Tag, string.Empty));
				},
				page =>
				{
					LantavoPageDetail pageDetail = CreatePageDetail(fileDetail.FileType, page);
					pageDetail.FileDetail = fileDetail;
					fileDetail.PageDetails.Add(pageDetail);
					sizeDetectPageFinishedEventHandler?.Invoke(this, new LantavoPageDetailDetectEventArgs(pageDetail, fileDetail.PageDetails.Count - 1, commandParameter.Tag));
				});
			commandParameter.LogFile = Engine.LastLogFile;
			if (found == null)
			{
				throw new LantavoGffCallFailedException(LantavoNewToolsPortable.ExceptionFormat("Size detection of {0} failed: {1}", commandParameter.InputFile, Engine.LastError));
			}

			return fileDetail;
		}

		/// <summary>
		///	 Scans a sheet into the parameter's output file, streaming its rows.
		/// </summary>
		/// <returns>Whether the call succeeded.</returns>
		protected bool EngineCallScan(LantavoGffCommandParameterScan commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler, bool isMainScan)
		{
			string setup = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
							   "scan",
							   LantavoGraphicsEngineParameterCreator.CreateParameterString("main", isMainScan) +
							   LantavoGraphicsEngineParameterCreator.CreateParameterString("follow_up", commandParameter.IsFollowUpScan)) +
						   LantavoGraphicsEngineParameterCreator.CreateParameterGroup("out", LantavoGraphicsEngineParameterCreator.CreateParameterString("name", commandParameter.OutputFileName));
			var callbacks = CreateCallbacks(commandParameter, progressEventHandler);
			AddDataCallbacks(callbacks, 0, dataReceivedEventHandler, dataInitEventHandler);
			return Finish(commandParameter, Engine.Scan(setup, callbacks));
		}

		/// <summary>
		///	 Sets the scanner up.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine failed</exception>
		protected void InitScanner(string generalParameter, string scannerParameter, string additionalParameter)
		{
			Check(Engine.InitScanner(generalParameter, scannerParameter, additionalParameter));
		}

		/// <summary>
		///	 Updates the scanner's mechanics setup.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine failed</exception>
		protected void UpdateScanner(string generalParameter, string scannerParameter, string additionalParameter)
		{
			Check(Engine.UpdateScanner(generalParameter, scannerParameter, additionalParameter));
		}

		/// <summary>
		///	 Moves the scanner home.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine failed</exception>
		protected void ResetScanner()
		{
			Check(Engine.ResetScanner());
		}

		/// <summary>
		///	 Stops the scanner.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine failed</exception>
		protected void StopScanner()
		{
			Check(Engine.StopScanner());
		}

		/// <summary>
		///	 Normalizes the scanner's light.
		/// </summary>
		/// <exception cref="LantavoGffCallFailedException">If the engine failed</exception>
		protected void LightNormalizationScanner()
		{
			Check(Engine.LightNormalizationScanner());
		}

		/// <summary>
		///	 Unloads the engine.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///	 Unloads the engine.
		/// </summary>
		/// <param name="disposing">Whether called from Dispose.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed && disposing)
			{
				_engine?.Dispose();
				_engine = null;
			}

			_disposed = true;
		}

		private GffEngine Engine
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}

				return _engine ?? throw new InvalidOperationException("Graphics engine not loaded");
			}
		}

		private GffCallbacks CreateCallbacks(LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			return new GffCallbacks { Progress = percent => progressEventHandler?.Invoke(this, new LantavoExecutingCommandProgressEventArgs(commandParameter, percent)) };
		}

		private void AddDataCallbacks(GffCallbacks callbacks, uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
		{
			callbacks.DataWidth = dataWidth;
			callbacks.Data = (data, endOfData) => dataReceivedEventHandler?.Invoke(this, new LantavoGraphicDataReceivedEventArgs(data, endOfData));
			callbacks.DataInit = format => dataInitEventHandler?.Invoke(this, new LantavoGraphicDataInitEventArgs(new LantavoGraphicsDataFormat
			{
				IsColor = format.IsColor,
				Resolution = new LantavoResolution(format.DpiX, format.DpiY),
				Size = new LantavoPixelSize(format.Width, format.Height),
				BytesPerLine = format.BytesPerLine,
			}));
		}

		private bool Finish(LantavoGffCommandParameter commandParameter, bool succeeded)
		{
			commandParameter.LogFile = Engine.LastLogFile;
			if (!succeeded)
			{
				LantavoTracer.TraceError("Graphics engine call failed: {0}", Engine.LastError);
			}

			return succeeded;
		}

		private void Check(bool succeeded)
		{
			if (!succeeded)
			{
				throw new LantavoGffCallFailedException(Engine.LastError);
			}
		}

		private static void SetFileType(LantavoFileDetail fileDetail, string type)
		{
			switch (type)
			{
				case "pdf":
					fileDetail.FileType = LantavoFileType.Pdf;
					break;
				case "ps":
					fileDetail.FileType = LantavoFileType.Postscript;
					break;
				case "tif":
					fileDetail.FileType = LantavoFileType.Tiff;
					fileDetail.ImageDataFormat = LantavoImageDataFormat.Tiff;
					break;
				default:
					fileDetail.FileType = LantavoFileType.Image;
					fileDetail.ImageDataFormat = type == "png" ? LantavoImageDataFormat.Png
						: type == "jpg" ? LantavoImageDataFormat.Jpeg
						: type == "gif" ? LantavoImageDataFormat.Gif : LantavoImageDataFormat.Bmp;
					break;
			}
		}

		private static LantavoPageDetail CreatePageDetail(LantavoFileType fileType, GffPageInfo page)
		{
			LantavoPageDetail pageDetail;
			if (fileType == LantavoFileType.Pdf)
			{
				pageDetail = new LantavoPdfPageDetail { ColorMode = LantavoColorMode.Color };
			}
			else if (fileType == LantavoFileType.Postscript)
			{
				pageDetail = new LantavoPostscriptPageDetail { ColorMode = LantavoColorMode.Color };
			}
			else
			{
				bool isColor = page.IsColor ?? page.Bits >= 24;
				pageDetail = new LantavoRasterPageDetail
				{
					Resolution = new LantavoResolution(page.DpiX, page.DpiY),
					ResolutionIsGuessed = page.DpiGuessed,
					BitsPerSample = page.Bits >= 24 ? 8 : page.Bits,
					SizePixel = new LantavoPixelSize(page.WidthPixel, page.HeightPixel),
					ColorMode = isColor ? LantavoColorMode.Color : page.Bits == 1 ? LantavoColorMode.Monochrome : LantavoColorMode.GrayScale,
				};
			}

			pageDetail.PageIndex = page.Index;
			pageDetail.Size = new LantavoMillimeterSize(page.WidthMm, page.HeightMm);
			pageDetail.InkedArea = new LantavoMillimeterRectangle(0, 0, page.WidthMm, page.HeightMm);
			return pageDetail;
		}
	}
}
