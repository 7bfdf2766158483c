using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
	/// <summary>
	/// Proxy for unmanaged Graphics Engine function calls.
	/// </summary>
	public class LantavoGraphicsEngineCore : LantavoManagedGffWrapper, ILantavoGraphicsEngineCore
	{
		#region Constants

		/// <summary>
		/// Relative tile output names are placed in this subdirectory under the temp path; rooted
		/// names bypass it.
		/// </summary>
		private const string SubdirectoryPreviewsName = "ServerPreviews";

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the LantavoGraphicsEngineCore class.
		/// </summary>
		/// <param name="graphicsEngineDirectory">Full graphics engine directory name</param>
		/// <param name="graphicsEngineDataDirectory">Full graphics engine data directory name</param>
		/// <param name="graphicsEngineDebugPath">The debugging directory to be used for each engine instance e.g. "D:\\temp". Specifing NULL enables some. Specifing Empty will turn off the debugging.</param>
		/// <param name="verboseMode">TRUE if engine is running in verbose mode; otherwise FALSE</param>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public LantavoGraphicsEngineCore(
			string graphicsEngineDirectory,
			string graphicsEngineDataDirectory,
			string graphicsEngineDebugPath,
			bool verboseMode) : base(graphicsEngineDirectory, graphicsEngineDataDirectory, graphicsEngineDebugPath, verboseMode)
		{
			//Setup graphics engine roms path, because only for the first buffer engine call frame
			//hast to be correct!
			LoadGraphicsEngine();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Makes a print call to the graphics engine.
		/// </summary>
		/// <param name="commandParameter">Command parameters object.</param>
		/// <param name="costTrackingEventHandler">Event handler for the cost tracking event.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		/// <returns>Updated printer return info</returns>
		public LantavoPrinterReturnInfo RunGraphicsEnginePrint(LantavoGffCommandParameterPrint commandParameter, EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				// The return info is filled in by the engine call, so a fresh instance is created
				// per print and returned only when the call succeeds.
				throw new ArgumentNullException("commandParameter");
			}

			// Engine call should be returned with outFile gff parameter. When outFile is specified then OetCleanPrintGffString 
			// should be empty in printer import outputdriver!
			LantavoPrinterReturnInfo returnInfo = new LantavoPrinterReturnInfo();

			// A false result is turned into a traced exception, so callers never receive a partly
			// filled return info.
			if (!this.EngineCallPrint(commandParameter, returnInfo, costTrackingEventHandler, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}

			return returnInfo;
		}

		/// <summary>
		/// Makes a separator sheet call to the graphics engine.
		/// </summary>
		/// <param name="commandParameter">Command parameters object.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void RunGraphicsEngineSeparatorSheet(LantavoGffCommandParameterSeparatorSheet commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			// Only the first print object supplies resolution, colour mode and dithering path for
			// the separator sheet; First throws if the task has none.
			LantavoPrintObject printObject = commandParameter.PrintTask.PrintObjects.First();
			string pgfEngineCallin = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupSeparatorSheet(commandParameter.Text, printObject.PrintResolution, commandParameter.Height);

			// Special handling for color print on color printer
			if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Rgb24ColorMode)
			{
				// RGB output needs both the colour space switch and the dithering setup appended
				// after the base setup string.
				pgfEngineCallin = pgfEngineCallin + "/color_space=(output=rgb) /config=(/bits=24 /planes=1)"; // change output color space to RGB
				pgfEngineCallin = pgfEngineCallin + LantavoGraphicsEngineSetupCreatorPrint.GetDitheringGraphicsEngineSetup(printObject.MediaPrintModeVersionPath);
			}

			// An empty string is passed as the third setup argument, so the separator sheet output
			// carries no extra parameter there.
			string pgfEngineCallout = LantavoGraphicsEngineSetupCreatorPrint.GetPrintSetupOutput(commandParameter.Printer, printObject, string.Empty, commandParameter.PrintModeSetup);

			if (!this.EngineCallProgress(pgfEngineCallin, pgfEngineCallout, commandParameter, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a preview call to the graphics engine.
		/// </summary>
		/// <param name="engineCallin">PGF engine call in string</param>
		/// <param name="engineCallout">PGF engine call out string</param>
		/// <param name="commandParameter">Command parameters object.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void RunGraphicsEngineCallWithPreview(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			if (!this.EngineCallProgress(engineCallin, engineCallout, commandParameter, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a generic call to the graphics engine.
		/// </summary>
		/// <param name="engineCallin">PGF engine call in string</param>
		/// <param name="engineCallout">PGF engine call out string</param>
		/// <param name="commandParameter">Command parameters object.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void RunGraphicsEngineCall(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			if (!this.EngineCallProgress(engineCallin, engineCallout, commandParameter, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a writer call to create the Multipage Postscript file with specified separation.
		/// </summary>
		/// <param name="printObject">The print object.</param>
		/// <param name="iccContainer">Optional proof ICC container.</param>
		/// <param name="commandParameter">Command parameters object.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <param name="multipagePsEventHandler">Event handler for the Multipage Postscript event.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void RunGraphicsEngineCallMultipagePs(LantavoPrintObject printObject, LantavoIccContainer iccContainer, LantavoGffCommandParameterMultipagePsSeparation commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			// Stays null unless font fallback overwrite is explicitly enabled, letting the setup
			// creator use its default font handling.
			string fallbackFontName = null;

			// special handling for Chinese fonts for PDF file format
			if (commandParameter.FileFormatSetting != null && commandParameter.FileFormatSetting.EnableFontFallbackOverwrite == true)
			{
				fallbackFontName = commandParameter.FileFormatSetting.FallbackFont;
			}

			string pgfEngineCallin = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEnginePostscriptSeparation(printObject, iccContainer, fallbackFontName);
			// The separation produces its pages through the multipage event handler rather than an
			// output file, so a dummy output is given.
			string pgfEngineCallout = "/out_dummy";

			if (!this.EngineCallProcessMultipagePs(pgfEngineCallin, pgfEngineCallout, commandParameter, progressEventHandler, multipagePsEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a statistic call to the graphics engine.
		/// </summary>
		/// <param name="commandParameterHistogram">Command parameters for histogram creation.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <returns>Data container with the histogram data</returns>
		unsafe public LantavoHistogram CreateHistogram(LantavoGffCommandParameterHistogram commandParameterHistogram, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameterHistogram == null)
			{
				throw new ArgumentNullException("commandParameterHistogram");
			}

			LantavoHistogram histogramReturn = null;

			// Reading file parameters
			string pgfEngineCallin = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterHistogram);

			LantavoHistogramStruct lantavoHistogram = new LantavoHistogramStruct();
			// Each channel has 256 bins, one per 8-bit value, matching the 0 to 255 loops that
			// read them back.
			lantavoHistogram.Red = new int[256];
			lantavoHistogram.Green = new int[256];
			lantavoHistogram.Blue = new int[256];

			IntPtr unmanagedMemoryPointer = IntPtr.Zero;

			try
			{
				// Pointer allocating
				unmanagedMemoryPointer = Marshal.AllocHGlobal(Marshal.SizeOf(lantavoHistogram));
				if (unmanagedMemoryPointer != IntPtr.Zero)
				{
					// Parameter for Statistc
					if (LantavoNewTools.GetPlatform() != LantavoPlatform.X64_64BitOr32BitOs)
					{
						// The engine of this build is a 64-bit one, so any other platform is
						// rejected before the pointer is converted.
						throw new PlatformNotSupportedException("System architecture is not supported by GFF_DLL.");
					}

					// The pointer is written as at least 8 hex digits, e.g. 0x0012FF40 becomes
					// "0012FF40"; the whole 64-bit address is kept.
					string statParameter = string.Format(CultureInfo.InvariantCulture, "{0:X8}", (long)unmanagedMemoryPointer.ToPointer());

					// Parameter for skip_x,skip_y and xoffset,yOffset
					pgfEngineCallin = pgfEngineCallin + LantavoGraphicsEngineParameterCreatorPreview.CreateFilteringGffString(commandParameterHistogram);
					string tempColorString = string.Empty;

					// set pgfCallIn for used color space
					switch (commandParameterHistogram.ColorSpace)
					{
						// Lab output still asks the engine for rgb-mode statistics; the three
						// slots are read back as L, a and b below.
						case LantavoColorManagementColorSpace.CieLab:
							pgfEngineCallin = pgfEngineCallin + "/color_space=(output=labu) /config=(/bits=24 /planes=1)";
							tempColorString = string.Format(CultureInfo.InvariantCulture, "/statistics=(/stat={0} /mode=rgb) ", statParameter);
							break;
						case LantavoColorManagementColorSpace.Rgb:
							pgfEngineCallin = pgfEngineCallin + "/color_space=(output=rgb) /config=(/bits=24 /planes=1)";
							tempColorString = string.Format(CultureInfo.InvariantCulture, "/statistics=(/stat={0} /mode=rgb) ", statParameter);
							break;
					}

					// Parameter for Output
					string pgfEngineCallout = tempColorString + "/out_dummy";

					// GFF
					if (!this.EngineCallProgress(pgfEngineCallin, pgfEngineCallout, commandParameterHistogram, progressEventHandler))
					{
						string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
						LantavoTracer.TraceError(message);
						throw new LantavoGffCallFailedException(message);
					}

					// Get Pointer
					lantavoHistogram = (LantavoHistogramStruct)Marshal.PtrToStructure(unmanagedMemoryPointer, typeof(LantavoHistogramStruct));

					//read out and set structure
					switch (commandParameterHistogram.ColorSpace)
					{
						case LantavoColorManagementColorSpace.CieLab:
							LantavoHistogramLab lantavoHistogramLab = new LantavoHistogramLab();
							for (int i = 0; i <= 255; i++)
							{
								// Red, Green and Blue slots map to L, a and b in that order.
								lantavoHistogramLab.LChannel.HistogramData[(byte)i] = lantavoHistogram.Red[i];
								lantavoHistogramLab.AChannel.HistogramData[(byte)i] = lantavoHistogram.Green[i];
								lantavoHistogramLab.BChannel.HistogramData[(byte)i] = lantavoHistogram.Blue[i];
							}
							histogramReturn = lantavoHistogramLab;
							break;
						case LantavoColorManagementColorSpace.Rgb:
							LantavoHistogramRgb lantavoHistogramRgb = new LantavoHistogramRgb();
							for (int i = 0; i <= 255; i++)
							{
								lantavoHistogramRgb.RedChannel.HistogramData[(byte)i] = lantavoHistogram.Red[i];
								lantavoHistogramRgb.GreenChannel.HistogramData[(byte)i] = lantavoHistogram.Green[i];
								lantavoHistogramRgb.BlueChannel.HistogramData[(byte)i] = lantavoHistogram.Blue[i];
							}
							histogramReturn = lantavoHistogramRgb;
							break;
						default:
							throw new NotImplementedException(LantavoNewToolsPortable.ExceptionFormat("Color space {0} not supported", commandParameterHistogram.ColorSpace));
					}
				}
			}
			finally
			{
				if (unmanagedMemoryPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(unmanagedMemoryPointer);
				}
			}

			// Stays null only if the allocation returned zero, in which case no engine call was
			// made.
			return histogramReturn;
		}

		/// <summary>
		/// Makes a writer call to create a preview in a given format.
		/// </summary>
		/// <param name="commandParameterPreview">Command parameters for preview creation.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		public void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameterPreview == null)
			{
				throw new ArgumentNullException("commandParameterPreview");
			}

			string scaling = string.Empty;

			// Writing file parameters
			string pgfEngineCallin = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterPreview);
			string pgfEngineCallout = string.Format(CultureInfo.InvariantCulture, @"/color_space=(output=rgb) /out_file=(/name=""{0}"")", commandParameterPreview.OutputFile);

			// A value of -1 in either dimension disables scaling and keeps the source size.
			if (commandParameterPreview.PreviewWidth != -1 && commandParameterPreview.PreviewHeight != -1)
			{
				scaling = string.Format(
					CultureInfo.InvariantCulture,
					"/scale=(/max_len={0} /max_lin={1} /prop /bits=24 /median /make_isotropic=mean) ",
					commandParameterPreview.PreviewWidth,
					commandParameterPreview.PreviewHeight);
			}

			// A separating space is always appended, even when no scaling is set.
			pgfEngineCallin = pgfEngineCallin + " " + scaling;

			if (!this.EngineCallProgress(pgfEngineCallin, pgfEngineCallout, commandParameterPreview, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a writer call to create a preview in a given format.
		/// </summary>
		/// <param name="commandParameterPreview">Command parameters for preview creation.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <param name="dataWidth">Data width in bits for buffer engine paramter</param>
		/// <param name="dataReceivedEventHandler">Event handler for the data received event.</param>
		/// <param name="dataInitEventHandler">Event handler for the data initiated event.</param>
		public void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, uint dataWidth, EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
		{
			// Argument test
			if (commandParameterPreview == null)
			{
				throw new ArgumentNullException("commandParameterPreview");
			}

			string scaling = string.Empty;

			// Writing file parameters
			string pgfEngineCallin = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterPreview);
			string pgfEngineCallout = string.Format(CultureInfo.InvariantCulture, @"/color_space=(output=rgb) /out_file=(/name=""{0}"")", commandParameterPreview.OutputFile);

			if (commandParameterPreview.PreviewWidth != -1 && commandParameterPreview.PreviewHeight != -1)
			{
				scaling = string.Format(
					CultureInfo.InvariantCulture,
					"/scale=(/max_len={0} /max_lin={1} /prop /bits=24 /median /make_isotropic=mean) ",
					commandParameterPreview.PreviewWidth,
					commandParameterPreview.PreviewHeight);
			}

			pgfEngineCallin = pgfEngineCallin + " " + scaling;

			// Same setup as the file-only overload, but image data is also streamed to the data
			// handlers at the given bit width.
			if (!this.EngineCallProgressData(pgfEngineCallin, pgfEngineCallout, commandParameterPreview, progressEventHandler, dataWidth, dataReceivedEventHandler, dataInitEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a writer call to create a preview in a given format for a Booklet stack
		/// </summary>
		/// <param name="commandParameterPreview">command parameters for the preview creation</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		public void CreatePreviewByFile(LantavoGffCommandParameterPreviewTiles commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			if (commandParameterPreview == null)
			{
				throw new ArgumentNullException("commandParameterPreview");
			}

			string scaling = string.Empty;
			StringBuilder tpipeCallouts = new StringBuilder();
			// Tile rectangles are in pixels of the whole page, so the preview area origin is
			// converted to pixels to make tile offsets relative to it.
			long fromX = commandParameterPreview.Rectangle.Left.FromMillimeterToPixel(commandParameterPreview.OutputResolution.HorizontalDpi);
			long fromY = commandParameterPreview.Rectangle.Top.FromMillimeterToPixel(commandParameterPreview.OutputResolution.VerticalDpi);

			foreach (LantavoGffPreviewTile tile in commandParameterPreview.Tiles)
			{
				string skipX = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"skip_x",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", tile.Rectangle.Position.Left - fromX) + " " +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("len", tile.Rectangle.Size.Width)
				);

				string skipY = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"skip_y",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", tile.Rectangle.Position.Top - fromY) + " " +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("lin", tile.Rectangle.Size.Height)
				);

				// A scale group is emitted only for a factor other than 1.0; an exact 1.0 keeps
				// the tile unscaled.
				string scale = tile.Scaling != 1.0
					? LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"scale",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("factor", tile.Scaling) + " " +
						"/bits=24 /median /make_isotropic=mean")
					: string.Empty;

				string outputFileName;
				if (Path.IsPathRooted(tile.OutputFileName))
				{
					// Set full name
					outputFileName = tile.OutputFileName;
				}
				else
				{
					// Set relative path just to file name
					outputFileName = Path.Combine(LantavoNewTools.GetTempPath(), SubdirectoryPreviewsName, tile.OutputFileName);
				}

				string outFile = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"out",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("name", outputFileName));

				string writer = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"writer",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("type", tile.OutputFileExtension) + " " +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("pack", "0") + " " +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("motorola", "N")
				);

				// Each tile becomes one tpipe branch, cutting its own region and writing its own
				// file from the same read pass.
				tpipeCallouts.AppendLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("tpipe", skipY + " " + skipX + " " + scale + " /config=dpi=96 " + writer + " " + outFile));
			}

			// Writing file parameters
			string pgfEngineCallin = "/color_space=(output=rgb)" + Environment.NewLine + tpipeCallouts.ToString() + "/out_dummy";

			// Reading file parameters
			string pgfEngineCallout = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadString(commandParameterPreview);

			if (commandParameterPreview.PreviewWidth != -1 && commandParameterPreview.PreviewHeight != -1)
			{
				// Unlike the single previews this scale has no /bits=24, so the bit depth is left
				// to the engine.
				scaling = string.Format(
					CultureInfo.InvariantCulture,
					"/scale=(/max_len={0} /max_lin={1} /prop /median /make_isotropic=mean) ",
					commandParameterPreview.PreviewWidth,
					commandParameterPreview.PreviewHeight);
			}

			// Parameter for skip_x,skip_y and xoffset,yOffset
			string protectArea = LantavoGraphicsEngineParameterCreatorPreview.CreateFilteringGffString(commandParameterPreview);

			string tempString = pgfEngineCallout + " " + protectArea + " " + scaling;

			// Arguments are read side first, then the tpipe output side, despite the variable
			// names.
			if (!this.EngineCallProgress(tempString, pgfEngineCallin, commandParameterPreview, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Makes a file detail call to the graphics engine.
		/// </summary>
		/// <param name="commandParameterSizeDetect">Command parameter.</param>
		/// <param name="sizeDetectInitEventHandler">Event handle for file detail detect init.</param>
		/// <param name="sizeDetectFinishedEventHandler">Event handle for file detail detect finished.</param>
		/// <param name="sizeDetectPageFinishedEventHandler">Event handle for page detail detect finished.</param>
		/// <exception cref="ArgumentNullException">If the commandParameterSizeDetect parameter is NULL</exception>
		/// <returns>Returns the file detail</returns>
		public LantavoFileDetail GetFileDetail(LantavoGffCommandParameterSizeDetect commandParameterSizeDetect, System.EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, System.EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, System.EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
		{
			// Argument test
			if (commandParameterSizeDetect == null)
			{
				throw new ArgumentNullException("commandParameterSizeDetect");
			}

			// Starts as an empty detail so a failure can still return an object marked Invalid.
			LantavoFileDetail fileDetail = new LantavoFileDetail();

			try
			{
				fileDetail = this.EngineCallGetFileDetails(commandParameterSizeDetect, sizeDetectInitEventHandler, sizeDetectPageFinishedEventHandler);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
				fileDetail.FileType = LantavoFileType.Invalid;
				// On failure the init handler is still raised, with the invalid detail, so
				// listeners waiting for init are not left hanging.
				sizeDetectInitEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(fileDetail, fileDetail, string.Empty));
			}

			// The finished handler is raised on both success and failure.
			sizeDetectFinishedEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(fileDetail, null, commandParameterSizeDetect.LogFile));

			return fileDetail;
		}

		/// <summary>
		/// Makes a scan call to the graphics engine.
		/// </summary>
		/// <param name="commandParameter">Command parameters object.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <param name="dataReceivedEventHandler">Event handler for the data received event.</param>
		/// <param name="dataInitEventHandler">Event handler for the data initiation event.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void RunGraphicsEngineScan(
			LantavoGffCommandParameterScan commandParameter,
			EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
			EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler,
			EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			if (!this.EngineCallScan(commandParameter, progressEventHandler, dataReceivedEventHandler, dataInitEventHandler, commandParameter.IsMainScan))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Initiate the engine class and setup the scanner
		/// </summary>
		/// <param name="scannerInfo">Scanner information</param>
		/// <exception cref="ArgumentNullException">If the scannerInfo parameter is NULL</exception>
		public void RunInitScanner(LantavoScannerInfo scannerInfo)
		{
			// Argument test
			if (scannerInfo == null)
			{
				throw new ArgumentNullException("scannerInfo");
			}

			string generalParameter = LantavoGraphicsEngineSetupCreatorScan.GetGeneralParameterGffString(scannerInfo);
			string scannerParameter = LantavoGraphicsEngineSetupCreatorScan.GetScannerParameterGffString(scannerInfo);
			string additionalParameter = LantavoGraphicsEngineSetupCreatorScan.GetGffAdditionalScannerJobParameters(scannerInfo, null);
			this.InitScanner(generalParameter, scannerParameter, additionalParameter);
		}

		/// <summary>
		/// Update the mechanics setup of the scanner
		/// </summary>
		/// <param name="scannerInfo">Scanner information</param>
		/// <param name="additionalJobParameter">Additional job parameter</param>
		/// <exception cref="ArgumentNullException">If the scannerInfo parameter is NULL</exception>
		public void RunUpdateScanner(LantavoScannerInfo scannerInfo, string additionalJobParameter)
		{
			// Argument test
			if (scannerInfo == null)
			{
				throw new ArgumentNullException("scannerInfo");
			}

			string generalParameter = LantavoGraphicsEngineSetupCreatorScan.GetGeneralParameterGffString(scannerInfo);
			string scannerParameter = LantavoGraphicsEngineSetupCreatorScan.GetScannerParameterGffString(scannerInfo);
			string gffAdditionalScannerJobParameters = LantavoGraphicsEngineSetupCreatorScan.GetGffAdditionalScannerJobParameters(scannerInfo, additionalJobParameter);
			this.UpdateScanner(generalParameter, scannerParameter, gffAdditionalScannerJobParameters);
		}

		/// <summary>
		/// Move scanner back to home position
		/// </summary>
		public void RunResetScanner()
		{
			this.ResetScanner();
		}

		/// <summary>
		/// Stop scanner and move back to home position
		/// </summary>
		public void RunStopScanner()
		{
			this.StopScanner();
		}

		/// <summary>
		/// Makes a light normalization to the scanner
		/// </summary>
		public void RunLightNormalization()
		{
			this.LightNormalizationScanner();
		}

		/// <summary>
		/// Makes to scan post processing
		/// </summary>
		/// <param name="commandParameter">Command parameter.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void DoScanPostProcessing(LantavoGffCommandParameterScanProcessing commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			LantavoJobFile jobFile = commandParameter.JobFile;
			// Single throws unless the scan job has exactly one page, one page detail and one
			// area.
			LantavoJobPage jobPage = jobFile.JobPages.Single();

			// Get raster resolution
			LantavoRasterPageDetail rasterPageDetail = jobFile.FileDetail.PageDetails.Single() as LantavoRasterPageDetail;
			if (rasterPageDetail == null)
			{
				LantavoTracer.TraceThisCannotHappen("Scan job file id {0} (Job id {1}) has no raster page detail", jobFile.Id, jobFile.JobItem.Id);
				// A non-raster page detail ends processing silently with only a trace, and no
				// output is written.
				return;
			}

			// Read
			string pgfCallIn = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupReadDitheredFile(jobFile.FileDetail.FilePoolFileName, jobPage.JobAreas.Single().AbsoluteRectangle, rasterPageDetail.Resolution, commandParameter.ExtractedIccProfileFileName);

			// Resolution
			string pgfCallOut = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(new LantavoResolution(jobFile.ScanSetting.OutputResolution));

			// Filter
			string filterString = string.Empty;
			switch (jobFile.ScanSetting.ColorMode)
			{
				// Simulated black and white uses the mono filter chain in monochrome space, while
				// true black and white uses it in grayscale.
				case LantavoColorMode.SimulatedBlackAndWhiteColorMode:
					// Setup filter chain if any
					if (jobFile.ScanSetting.FilterChainMono != null)
					{
						filterString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainMono, LantavoFilterChainColorSpace.Monochrome);
					}

					break;
				case LantavoColorMode.BlackAndWhiteColorMode:
					// Setup filter chain if any
					if (jobFile.ScanSetting.FilterChainMono != null)
					{
						filterString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainMono, LantavoFilterChainColorSpace.Grayscale);
					}

					break;
				case LantavoColorMode.Rgb24ColorMode:
					// Setup filter chain if any
					if (jobFile.ScanSetting.FilterChainColor != null)
					{
						filterString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(jobFile.ScanSetting.FilterChainColor, LantavoFilterChainColorSpace.TrueColor);
					}

					break;

				// An unknown colour mode runs without a filter instead of failing.
				default:
					LantavoTracer.TraceThisCannotHappen("Invalid color mode {0}", jobFile.ScanSetting.ColorMode);
					break;
			}

			// Additional border color
			string borderString = string.Empty;
			if (commandParameter.AdditionalBorder != null)
			{
				borderString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(commandParameter.AdditionalBorder, rasterPageDetail.Resolution);
			}

			// Rotate
			const LantavoRotation RotationFixedToZero = LantavoRotation.Degree000;
			LantavoRotation filmRotation = jobFile.ScanSetting.Rotation;
			// Only right-angle rotations reach the engine; any other value is replaced by zero
			// degrees and logged.
			switch (filmRotation)
			{
				case LantavoRotation.Degree000:
				case LantavoRotation.Degree090:
				case LantavoRotation.Degree180:
				case LantavoRotation.Degree270:
					break;

				default:
					filmRotation = RotationFixedToZero;
					LantavoTracer.TraceWarning("ScanSetting.Rotation is set to {0}. Only fixed rotation values are allowed. Fixed rotation by setting its value to {1}", jobFile.ScanSetting.Rotation, filmRotation);
					break;
			}

			string rotateString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(filmRotation);

			// Write
			LantavoFileFormatOutputSetting fileFormatOutputSetting = jobFile.ScanSetting.FileFormatOutputSetting;

			string customParameter = fileFormatOutputSetting.GetGraphicsEngineParameter(LantavoFileFormatOutputSetting.Convert(jobFile.ScanSetting.ColorMode));
			string writeString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupWriteFile(
					commandParameter.OutputFile,
					fileFormatOutputSetting.GraphicsEngineIdentifier,
					customParameter,
					commandParameter.DoAppend,
					commandParameter.ExtractedIccProfileFileName);

			// Stamping
			LantavoMillimeterSize fmmDescrepancy = rasterPageDetail.Size;
			// The stamp is placed over the whole scanned page at scale 1.0 with no rotation,
			// before the rotate step.
			LantavoMillimeterRectangle fmmDescrepancyRectangle = new LantavoMillimeterRectangle(0, 0, fmmDescrepancy.Width, fmmDescrepancy.Height);
			string stampString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(
				commandParameter.StampSetting,
				fmmDescrepancyRectangle,
				1.0,
				LantavoRotation.Degree000,
				jobFile.ScanSetting.ColorMode);

			// Demo stamp
			string demoStampString = string.Empty;
			if (commandParameter.DoDemoStamp)
			{
				demoStampString = LantavoGraphicsEngineParameterConverter.GetEvaluationStampGraphicsEngineSetup(jobFile.ScanSetting.OutputResolution);
			}

			// Call
			string engineCallin = pgfCallOut + filterString + stampString + rotateString + demoStampString + borderString + writeString;

			if (!this.EngineCallProgress(pgfCallIn, engineCallin, commandParameter, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		/// <summary>
		/// Dither a given print object
		/// </summary>
		/// <param name="commandParameter">Command parameters.</param>
		/// <param name="progressEventHandler">Event handler for the progress call.</param>
		/// <exception cref="ArgumentNullException">If the commandParameter parameter is NULL</exception>
		/// <exception cref="LantavoGffCallFailedException">If the interface failed to load the library</exception>
		public void DoDithering(LantavoGffCommandParameterDither commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
		{
			// Argument test
			if (commandParameter == null)
			{
				throw new ArgumentNullException("commandParameter");
			}

			string fallbackFontName = null;

			// special handling for Chinese fonts for PDF file format
			if (commandParameter.FileFormatSetting != null && commandParameter.FileFormatSetting.EnableFontFallbackOverwrite == true)
			{
				fallbackFontName = commandParameter.FileFormatSetting.FallbackFont;
			}

			string inputDitherString = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupDither(commandParameter.PrintObject, commandParameter.IccContainer, fallbackFontName);
			// The dithered result is written as PGF with no extra write parameters.
			string outputPgfWriteString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPgfWrite(commandParameter.OutputFile, string.Empty);

			if (!this.EngineCallProgress(inputDitherString, outputPgfWriteString, commandParameter, progressEventHandler))
			{
				string message = LantavoGffCallFailedException.CallFailedExceptionMessage(MethodBase.GetCurrentMethod());
				LantavoTracer.TraceError(message);
				throw new LantavoGffCallFailedException(message);
			}
		}

		#endregion
	}
}
