using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Helpers;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace De.Lantavo.Server
{
	public class LantavoSheetManager : ILantavoSheetManager
	{
		#region Private Constants

		private const string _accountingText = "{0}: {1}";

		#endregion

		#region Private Fields

		/// <summary>
		/// Maps each sheet's generated fingerprint to its PDF path so the printer side can look up
		/// the file. Entries are only added here, never removed, even when RemoveSheets deletes the
		/// files.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> _fingerPrintToSheetpath = new ConcurrentDictionary<string, string>();

		/// <summary>
		/// Target manager to access host printer.
		/// </summary>
		private readonly ILantavoTargetManager _targetManager;

		/// <summary>
		/// SettingsManager to retrieve the setting folder property
		/// </summary>
		private readonly ILantavoSettingManager _settingManager;

		/// <summary>
		/// JobManager to enumerate Queues for remove Files which no longer used.
		/// </summary>
		private readonly ILantavoJobManager _jobManager;

		/// <summary>
		/// Helper bool that tells us, if history queue is initialized or not. Used for removing orphaned files.
		/// </summary>
		private bool _historyQueueInitialized;

		/// <summary>
		/// Helper bool that tells us, if stored queue is initialized or not. Used for removing orphaned files.
		/// </summary>
		private bool _storedQueueInitialized;

		/// <summary>
		/// Helper bool that tells us, if pending queue is initialized or not. Used for removing orphaned files.
		/// </summary>
		private bool _pendingQueueInitialized;

		#endregion

		#region Ctor

		/// <summary>
		/// Subscribes to all three queue-initialized events; orphaned sheets are cleared only once
		/// all three have fired.
		/// </summary>
		public LantavoSheetManager(ILantavoTargetManager targetManager, ILantavoSettingManager settingManager, ILantavoJobManager jobManager)
		{
			_targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));
			_settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
			_jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
			_jobManager.PendingQueueInitialized += JobManager_PendingQueueInitialized;
			_jobManager.HistoryQueueInitialized += JobManager_HistoryQueueInitialized;
			_jobManager.StoredQueueInitialized += JobManager_StoredQueueInitialized;
		}

		#endregion

		#region Events

		/// <summary>
		/// Each handler sets its flag and then checks all three, so whichever queue initializes
		/// last triggers the cleanup. Exceptions are traced rather than rethrown into the job
		/// manager.
		/// </summary>
		private void JobManager_HistoryQueueInitialized(object sender, EventArgs e)
		{
			try
			{
				_historyQueueInitialized = true;
				TryRemoveOrphanedFiles();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void JobManager_PendingQueueInitialized(object sender, EventArgs e)
		{
			try
			{
				_pendingQueueInitialized = true;
				TryRemoveOrphanedFiles();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void JobManager_StoredQueueInitialized(object sender, EventArgs e)
		{
			try
			{
				_storedQueueInitialized = true;
				TryRemoveOrphanedFiles();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a Separator sheet for a whole <see cref="LantavoPrintJob"/>.
		/// </summary>
		/// <param name="workflowSetting">Needed to Separator Sheet size properties</param>
		/// <param name="printObjects">Print Objects of the Print Tasks.</param>
		/// <param name="printSet">Contains the information for which data the Separator Sheet has to be printed.</param>
		/// <param name="jobId">Identifies the Print Job for which the Separator Sheet has to be printed.</param>
		/// <returns>Needed to print and store Separator Sheet.</returns>
		public LantavoSheetData CreateJobSeparator(LantavoWorkflowSetting workflowSetting, IEnumerable<LantavoPrintObject> printObjects, LantavoPrintSet printSet, long jobId)
		{
			return CreateSheet(false, workflowSetting, printObjects, printSet, jobId, 0);
		}

		/// <summary>
		/// Creates a Separator sheet for a <see cref="LantavoPrintTask"/>.
		/// </summary>
		/// <param name="workflowSetting">Needed to Separator Sheet size properties</param>
		/// <param name="printObjects">Print Objects of the Print Tasks.</param>
		/// <param name="printSet">Contains the information for which data the Separator Sheet has to be printed.</param>
		/// <param name="jobId">Identifies the Print Job for which the Separator Sheet has to be printed.</param>
		/// <param name="setIndex">The Set Index of the print set the current Separator sheet is for.</param>
		/// <returns>Needed to print and store Separator Sheet.</returns>
		public LantavoSheetData CreateSetSeparator(LantavoWorkflowSetting workflowSetting, IEnumerable<LantavoPrintObject> printObjects, LantavoPrintSet printSet, long jobId, int setIndex)
		{
			return CreateSheet(true, workflowSetting, printObjects, printSet, jobId, setIndex);
		}

		/// <summary>
		/// Returns null for an unknown fingerprint instead of throwing.
		/// </summary>
		public string GetFilePoolFilePathByFingerprint(string fileFingerprint)
		{
			return _fingerPrintToSheetpath.TryGetValue(fileFingerprint, out string filePath) ? filePath : null;
		}

		#endregion

		#region PrivateMethods

		/// <summary>
		/// Creates a Separator Sheet with the information of the parameters and returns th needed informations to store and print them.
		/// </summary>
		/// <param name="isSetSeparator">The Type of sheet should be created. (Job separator or Set Separator)</param> 
		/// <param name="workflowSetting">Needed to calculate the sizes.</param>
		/// <param name="printObjects">Print Objects which are part of the printSet</param>
		/// <param name="printSet">Contains the information for which data the Separator Sheet has to be printed.</param>
		/// <param name="jobId">Identifies the Print Job for which the Separator Sheet has to be printed.</param>
		/// <param name="setIndex">The set index which has to be added to the Separator sheet.</param>
		/// <returns>Needed to print and store Separator Sheet.</returns>
		private LantavoSheetData CreateSheet(bool isSetSeparator, LantavoWorkflowSetting workflowSetting, IEnumerable<LantavoPrintObject> printObjects, LantavoPrintSet printSet, long jobId, int setIndex)
		{
			// Get the language to display the fields localized. Use DefaultLanguage if we don't know it. Use Fallback language (en-US) if the DefaultLanguage fails as well.
			LantavoCultureWrapper currentCulture = LantavoLocalization.GetAvailableCulture(_settingManager.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage, false);
			// Falls back to the default culture when the configured language is not available, so
			// the sheet text can still be localized.
			if (currentCulture == null)
			{
				LantavoTracer.TraceError("Culture for language {0} not found.", _settingManager.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage);
				currentCulture = LantavoLocalization.DefaultCulture;
			}
			// Generate a list of lines we want to print in our Separator. 
			string sheetPageText = GenerateSeparatorSheetText(isSetSeparator, workflowSetting.PrintJobSeparatorFields, setIndex, printObjects, printSet, currentCulture);

            // Calculate the sheet sizes based on the currently selected host printer.
            IEnumerable<LantavoMillimeterSizePlain> pagesizes = _targetManager.HostPrinter.GetAvailableSizes(String.Empty, LantavoFeederType.Tray, -1);
            // Uses the narrowest tray size the host printer reports, or 210 mm when it reports
            // none.
            Double sheetWidth = pagesizes.Any() ? pagesizes.Min(x => x.Width) : 210;
            Double sheetHeight = workflowSetting.SeparatorSheetHeight;
			// In this mode the sheet grows by the height of the last print task. PrintTasks must
			// not be empty, or Last() throws.
			if (workflowSetting.SeparatorSheetHeightMode == LantavoSeparatorSheetHeightMode.WithJobInformation)
			{
				// When Height mode is "With Job Information", than our separator sheet height is the height + the last print task.
				// This is only used if we want to print the separator sheet on the front and if we print it in a set mode.
				sheetHeight += printSet.PrintTasks.Last().Height;
			}
            // Never goes below the printer's minimum height. For example, a 150 mm setting with a
            // 200 mm minimum gives 200 mm.
            sheetHeight = Math.Max(sheetHeight, _targetManager.HostPrinter.MinimumSize.Y);

			// Create our PDF file we need to print.
			string sheetFilename = isSetSeparator ? "SetSeparator_Job_" + jobId + "_Set_" + setIndex + ".pdf" : "JobSeparator_Job_" + jobId + ".pdf";
			string newSheetPath = Path.Combine(_settingManager.ServerSetting.SheetDirectory, sheetFilename);
			// The arguments are passed as height, width into parameters declared width, height, so
			// the page is built with the two values swapped.
			int pageCount = CreatePdfSheet(sheetPageText, newSheetPath, sheetHeight, sheetWidth, jobId, currentCulture.Culture.CurrentInfoToFontName());

			// Make it available for the printer an return the needed information to print and store it.
			string separatorSheetFingerprint = Guid.NewGuid().ToString();
			// Fingerprints are new GUIDs, so the update branch is effectively never taken and the
			// returned value is newSheetPath.
			string tryAddRetVal = _fingerPrintToSheetpath.AddOrUpdate(separatorSheetFingerprint, newSheetPath, (key, oldValue) => newSheetPath);
			return new LantavoSheetData(separatorSheetFingerprint, tryAddRetVal, sheetHeight, sheetWidth, pageCount);
		}

		/// <summary>
		/// Generates the Content for our Separator Sheet based on the information of our print job and print task.
		/// </summary>
		/// <param name="isSetSeparator">Indicates if we want to print a job separator or a set separator.</param>
		/// <param name="fields">The fields we want to display.</param>
		/// <param name="currentSetIndex">The current Set Index if we print a set separator.</param>
		/// <param name="printObjects">Print Objects which are part of the printSet.</param>
		/// <param name="printSet">The PrintSet for which we want to print a Separator Sheet. (Can be the entire print job or just one set)</param>
		/// <param name="currentCulture">The Culture information of the language we want to use for our separator sheet.</param>
		/// <returns>A string with all lines we want to print.</returns>
		private static string GenerateSeparatorSheetText(bool isSetSeparator, LantavoSeparatorFields fields, int currentSetIndex, IEnumerable<LantavoPrintObject> printObjects, LantavoPrintSet printSet, LantavoCultureWrapper currentCulture)
		{
			// Get the first and the last print task. Last print task is for multi set, separator sheet on the back mode only, to display the total output only once.
			LantavoPrintObject firstPrintObject = printObjects.First();
			// The total set count comes from the last task's first print object. PrintTasks and
			// that object list must both be non-empty.
			LantavoPrintObject lastPrintObject = printSet.PrintTasks.Last().PrintObjects.First();
			StringBuilder separatorSheetStrBuilder = new StringBuilder();

			// Header of the set separator or the job separator sheet.
			if (isSetSeparator)
			{
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForKey("SeparatorFields_SetSeparatorSheet_Header"));
			}
			else
			{
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForKey("SeparatorFields_JobSeparatorSheet_Header"));
			}

			separatorSheetStrBuilder.AppendLine(" ");
			// Date and Time
			separatorSheetStrBuilder.AppendLine(currentCulture.Culture.Format("{0:d} {0:T}", DateTime.Now));
			separatorSheetStrBuilder.AppendLine(" ");

			// Job Name
			if (fields.HasFlag(LantavoSeparatorFields.JobName))
			{
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForFormatKey("SeparatorFields_JobName_Text", firstPrintObject.JobTitle, string.Empty));
			}

			// Job Number
			if (fields.HasFlag(LantavoSeparatorFields.JobNumber))
			{
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForFormatKey("SeparatorFields_JobNumber_Text", printSet.JobId, string.Empty));
			}

			// Set Number (only if fields should be displayed and the current sheet is a set sheet, not the entire Job sheet.)
			if (fields.HasFlag(LantavoSeparatorFields.SetNumber) & isSetSeparator && currentSetIndex >= 0)
			{
				// SetNumber is zero-based, hence +1 to show the count, e.g. a SetNumber of 2 shows
				// 3 sets.
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForFormatKey("SeparatorFields_SetNumber_Text", currentSetIndex, lastPrintObject.SetNumber + 1, string.Empty));
			}

			if (fields.HasFlag(LantavoSeparatorFields.Accounting))
			{
				// User Name (if available)
				string userName = firstPrintObject.UserName;
				// Falls back to the job owner when no user name is set.
				if (string.IsNullOrEmpty(userName))
				{
					userName = firstPrintObject.JobOwner;
				}

				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForFormatKey("SeparatorFields_UserName_Text", userName, string.Empty));
				foreach (KeyValuePair<string, string> keyValuePair in firstPrintObject.AccountingFields)
				{
					separatorSheetStrBuilder.AppendLine(currentCulture.Culture.Format(_accountingText, keyValuePair.Key, keyValuePair.Value));
				}
			}

			// Total Output
			if (fields.HasFlag(LantavoSeparatorFields.TotalOutput))
			{
				// Sums panel areas over all print objects in the set, so the total reflects this
				// set's whole output.
				double outputArea = 0;
				foreach (LantavoPrintObject printObject in printObjects)
				{
					outputArea += printObject.PanelRectangle.Area;
				}
				var displayFormat = LantavoConversionTools.MakeAreaString(currentCulture.Culture, LantavoConversion.GetFallbackSystem(currentCulture), false, outputArea);
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForFormatKey("SeparatorFields_TotalOutput_Text", printSet.PrintTasks.Count, displayFormat, string.Empty));
			}

			// File names
			if (fields.HasFlag(LantavoSeparatorFields.FileNames))
			{
				separatorSheetStrBuilder.AppendLine(" ");
				separatorSheetStrBuilder.AppendLine(currentCulture.Culture.GetLocalizedStringForFormatKey("SeparatorFields_FileName_Text", string.Empty, string.Empty));
				// Only the file name part is shown, and duplicates are printed once.
				foreach (string fileName in printObjects.Select(x => Path.GetFileName(x.OriginalFileName)).Distinct())
				{
					separatorSheetStrBuilder.AppendLine(" " + fileName);
				}
			}

			return separatorSheetStrBuilder.ToString();
		}

		/// <summary>
		/// Creates a PDF sheet from a string by parsing it to lines in form of a list. 
		/// </summary>
		/// <param name="content">The text which should be printed on the Separator sheet. Text has to be one string and be separated by \r\n. This is the default output of a TextBox control in wpf.</param>
		/// <param name="pdfFilePath">Where the file should be stored on the device.</param>
		/// <param name="width">The page width in millimeters.</param>
		/// <param name="height">The page height in millimeters.</param>
		/// <param name="jobId">The id of the print job, used for tracing.</param>
		/// <param name="fontName">The name of the font used for the text.</param>
		/// <returns>The number of pages the text was split into.</returns>
		private static int CreatePdfSheet(string content, string pdfFilePath, double width, double height, long jobId, string fontName)
		{
			// Draws one page. Lines are stacked at a fixed pitch of lineHeight plus
			// spaceBetweenLines.
			void CreatePage(PdfDocument document, IEnumerable<string> lines, double width, double height, double offsetTopBottom, double offsetLeftRight, XFont font, double lineHeight, double spaceBetweenLines)
			{
				// Create empty page and apply width/height.
				PdfPage page = document.AddPage();
				page.Width = XUnit.FromMillimeter(width);
				page.Height = XUnit.FromMillimeter(height);

				XGraphics gfx = XGraphics.FromPdfPage(page);

				double startCoordinateY = offsetTopBottom;
				double startCoordinateX = offsetLeftRight;
				double rectWidth = page.Width.Point - 2 * offsetLeftRight;

				// If offsetLeftRight is too big, ignore it and move the line very close to the borders.
				if (rectWidth < 100)
				{
					rectWidth = page.Width.Point; // We don't need any distance to the borders, so just move it to edges.
					startCoordinateX = 0;
				}

                // Add the lines to the page.
                foreach (string line in lines)
				{
					gfx.DrawString(line, font, XBrushes.Black, new XRect(startCoordinateX, startCoordinateY, rectWidth, lineHeight), XStringFormats.CenterLeft);
					startCoordinateY = startCoordinateY + lineHeight + spaceBetweenLines;
				}
			}

            // 100 pt is used for both the top/bottom and left/right margins.
            XUnit DefaultOffset = XUnit.FromPoint(100.0);
            // The lines per page will be calculated by the page height and these constants.
            XUnit HeightPerLine = XUnit.FromPoint(5.0);
            XUnit SpaceBetweenLines = XUnit.FromPoint(10.0);

            // Check content is not null.
            if (content == null)
				throw new ArgumentNullException(nameof(content));

			// Split the lines by default Environment.NewLine. This is just empty spaces or \r\n. Depending on the system, Unix or Windows.
			List<string> lines = content.SplitLines().ToList();
			// If our content ends with Environment.NewLine, just remove it, because it will always add an extra page.
			if (string.IsNullOrEmpty(lines.Last()))
			{
				lines.RemoveAt(lines.Count - 1);
			}

			double leftRightOffset = DefaultOffset.Point;
			double topBottomOffset = DefaultOffset.Point;
			// For example, a 297 mm page is about 841.9 pt; minus 200 pt of margins that leaves
			// 641.9, divided by 15 pt per line gives 42 lines.
			int linesPerSide = (int)((XUnit.FromMillimeter(height).Point - 2 * topBottomOffset) / (HeightPerLine.Point + SpaceBetweenLines.Point));

            // If the linesPerSide is too small, forget about the top bottom offsets and split it by lines.
            if (linesPerSide < 10)
			{
				linesPerSide = (int)(XUnit.FromMillimeter(height).Point / (HeightPerLine.Point + SpaceBetweenLines.Point));
				topBottomOffset = 0;
			}

			// Split them by linesPerSide. This is how many lines a page can contain based on margins, etc.
			IEnumerable<IEnumerable<string>> pages = SplitArray(lines.ToArray(), linesPerSide);

			LantavoTracer.TraceInfo("Printing Job Separator Sheet for job {0} ({1} pages)", jobId, pages.Count());

			int pageCount = 0;

			// Create new PDFDocument
			PdfDocument document = new PdfDocument();
			document.Info.Author = "Northwind";
			document.Info.Title = string.Empty; // Not needed due to missing trays during printing.
			document.Info.Subject = string.Empty;
			document.Info.Keywords = null;
			document.Info.CreationDate = DateTime.Now;
			document.Info.Creator = "Northwind Print System";

			// Determine the size and the page font.
			XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.WinAnsi);
			XFont usedFont = new XFont(fontName, 12, XFontStyleEx.Regular, options);

			// Create a new page for every new Page we just split.
			foreach (IEnumerable<string> singlePageLines in pages)
			{
				// Don't create empty pages. This check is only to check if the page doesn't contain any empty lines.
				if (!string.IsNullOrEmpty(string.Join(Environment.NewLine, singlePageLines)))
				{
					try
					{
						// The two spacing values are passed in swapped positions, so each line box
						// is 10 pt high with 5 pt of gap; the pitch is still 15 pt.
						CreatePage(document, singlePageLines, width, height, topBottomOffset, leftRightOffset, usedFont, SpaceBetweenLines.Point, HeightPerLine.Point);
					}
					catch (Exception e)
					{
						LantavoTracer.TraceException(e, "Can't create sheet.");
					}
					finally
					{
						pageCount++;
					}
				}
			}

			// Save the pdf after all PDF pages are created.
			document.Save(pdfFilePath);
			// Returns the number of chunks, including any skipped empty pages and pages whose
			// drawing failed.
			return pages.Count();
		}

		/// <summary>
		/// Divides an array into multiple equal parts of size "size". 
		/// </summary>
		/// <typeparam name="T">The T of the List or Array which should be split.</typeparam>
		/// <param name="array">The Array or list which should be splitted into. There can't be equal parts if the "size" is no multiple of array.Length.</param>
		/// <param name="size">How big should each part be?</param>
		/// <returns>The splitted array.</returns>
		private static IEnumerable<IEnumerable<T>> SplitArray<T>(T[] array, int size)
		{
			// The floating-point comparison yields a final partial chunk. For example, 23 lines
			// with size 10 gives 3 chunks of 10, 10 and 3 lines.
			for (int i = 0; i < (double)array.Length / size; i++)
			{
				yield return array.Skip(i * size).Take(size);
			}
		}

		/// <summary>
		/// We can just delete orphaned files, if we initialized our queues, otherwise we can have the issue, we deleted needed files.
		/// Eg. client does not remove a separator sheet from available sheets, if queues are not initialized. 
		/// </summary>
		private void TryRemoveOrphanedFiles()
		{
			// Deleting before all queues are loaded could remove sheets that queued jobs still
			// reference.
			if (_storedQueueInitialized && _historyQueueInitialized && _pendingQueueInitialized)
			{
				RemoveSheets();
			}
		}

		/// <summary>
		/// Removes all sheet files in the sheet directory.
		/// </summary>
		private void RemoveSheets()
		{
			// Deletes every file in the sheet directory, not only separator PDFs. Only
			// LantavoOperationFailedException is caught per file; any other exception stops the
			// loop.
			List<string> filesToRemove = Directory.EnumerateFiles(_settingManager.ServerSetting.SheetDirectory).ToList();
			LantavoTracer.TraceInfo("Deleting {0} sheet files.", filesToRemove.Count);
			foreach (string file in filesToRemove)
			{
				try
				{
					// Shredding follows the history queue setting.
					LantavoNewTools.SecureOrNormalDeleteFile(file, _settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
				}
				catch (LantavoOperationFailedException ex)
				{
					LantavoTracer.TraceExceptionMessageAndType(ex.InnerException ?? ex, "Error deleting file {0}", file);
				}
			}
		}

		#endregion
	}
}
