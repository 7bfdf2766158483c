/*
 * Tests for LantavoSheetManager that write job and set separator sheets as PDFs and then read the
 * text back with PdfSharp. The constructor resets the server data, creates the sheet directory and
 * builds a host printer with two trays and a roll. This printer is handed to the manager through a
 * fake target manager. The tests check the page size, the page count, the text lines and the
 * lookup of a sheet file by fingerprint.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Stubs.PdfFonts;
    using PdfSharp.Pdf;
    using PdfSharp.Pdf.Content;
    using PdfSharp.Pdf.Content.Objects;
    using PdfSharp.Pdf.IO;
    using Xunit;

    /// <summary>
    /// The sheet manager writing the separator sheets of a print job and of its sets as PDFs the printer takes.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class SheetManagerTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoSheetManager _manager;
        /// <summary>
        /// This is the base sheet height (100 mm) used by both tests. Each test sets its own
        /// separator fields.
        /// </summary>
        private readonly LantavoWorkflowSetting _workflow = new LantavoWorkflowSetting { SeparatorSheetHeight = 100 };

        public SheetManagerTests()
        {
            // The font resolver is registered before any sheet is drawn.
            LantavoFontConfigResolver.Register();
            Directory.CreateDirectory(ServerData.Reset());
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The manager writes its PDFs into this directory, so the directory must exist.
            Directory.CreateDirectory(_settingManager.ServerSetting.SheetDirectory);

            // The host printer holds A4 and A3 in its trays and a wide roll.
            var printer = new LantavoInstalledPrinter { MinimumSize = new LantavoMillimeterExtent { Y = 150 } };
            // The trays hold 297 x 420 and 210 x 297 media. The roll is 914 wide with length 0.
            printer.PrinterStateInfo.Feeders = new List<LantavoFeeder> { Feeder(LantavoFeederType.Tray, 297, 420), Feeder(LantavoFeederType.Tray, 210, 297), Feeder(LantavoFeederType.Roll, 914, 0) };
            // The fake answers the HostPrinter property getter with the printer above. The job
            // manager fake is given no answers.
            var targetManager = new InterfaceFake<ILantavoTargetManager>().Answer("get_HostPrinter", a => printer);
            _manager = new LantavoSheetManager(targetManager.Object, _settingManager, new InterfaceFake<ILantavoJobManager>().Object);
        }

        public void Dispose()
        {
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        private static LantavoFeeder Feeder(LantavoFeederType type, double width, double length)
        {
            return new LantavoFeeder
            {
                Type = type,
                Installed = new LantavoFeederInstalled { Installed = true },
                LoadedMedia = new LantavoLoadedMedia { MediaSize = new LantavoMediaSize { X = width, Y = length } },
            };
        }

        private static LantavoPrintObject PrintObject(string file, int setNumber)
        {
            // Each print object is 100 x 200 mm and carries one accounting field.
            var printObject = new LantavoPrintObject { JobTitle = "Plan", JobOwner = "anna", OriginalFileName = "/plans/" + file, SetNumber = setNumber, PanelRectangle = new LantavoMillimeterRectangle(0d, 0d, 100d, 200d) };
            printObject.AccountingFields.Add("Cost centre", "42");
            return printObject;
        }

        private static LantavoPrintSet PrintSet(params LantavoPrintObject[] lastTaskObjects)
        {
            // The set has two tasks: a 300 mm task with one object in set 0, and a 400 mm last
            // task with the given objects.
            var set = new LantavoPrintSet { JobId = 7 };
            set.PrintTasks.Add(new LantavoPrintTask { Height = 300, PrintObjects = { PrintObject("plan.pdf", 0) } });
            set.PrintTasks.Add(new LantavoPrintTask { Height = 400, PrintObjects = lastTaskObjects.ToList() });
            return set;
        }

        private static (PdfDocument document, List<string> lines) ReadSheet(string path)
        {
            // Import mode opens the file read-only, which is enough to read the page contents.
            PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            var lines = new List<string>();
            foreach (PdfPage page in document.Pages)
            {
                // Each Tj operator shows one string, and here each string is one line of the
                // sheet's text.
                foreach (COperator op in ContentReader.ReadContent(page).OfType<COperator>().Where(x => x.OpCode.Name == "Tj"))
                {
                    lines.Add(((CString)op.Operands[0]).Value);
                }
            }
            return (document, lines);
        }

        [Fact]
        public void AJobSeparatorListsTheJobOnTheNarrowestTrayMediaAndIsFoundByItsFingerprint()
        {
            _workflow.PrintJobSeparatorFields = LantavoSeparatorFields.JobName | LantavoSeparatorFields.JobNumber | LantavoSeparatorFields.Accounting | LantavoSeparatorFields.TotalOutput | LantavoSeparatorFields.FileNames;
            var printSet = PrintSet(PrintObject("plan.pdf", 1));

            // The two print objects are 100 x 200 mm each: 2 x 0.02 m² = 0.04 m², which is about
            // 0.4306 ft² and is shown as 0.43.
            LantavoSheetData sheet = _manager.CreateJobSeparator(_workflow, printSet.PrintTasks.SelectMany(x => x.PrintObjects), printSet, 7);

            Assert.Equal(Path.Combine(_settingManager.ServerSetting.SheetDirectory, "JobSeparator_Job_7.pdf"), _manager.GetFilePoolFilePathByFingerprint(sheet.FingerPrint));
            // A fingerprint the manager never produced gives null, not an exception.
            Assert.Null(_manager.GetFilePoolFilePathByFingerprint("unknown"));
            // The sheet is at least the printer's minimum length (150 mm, more than the 100 mm set), across
            // the narrowest tray media (210 mm); the page and the sheet data give it as 150 x 210.
            Assert.Equal((150d, 210d, 1), (sheet.Width, sheet.Height, sheet.PageCount));
            var (document, lines) = ReadSheet(sheet.SheetPath);
            PdfPage page = Assert.Single(document.Pages.Cast<PdfPage>());
            Assert.Equal((150d, 210d), (Math.Round(page.Width.Millimeter), Math.Round(page.Height.Millimeter)));
            Assert.Equal("Job separator sheet", lines[0]);
            // Only the lines from the fifth one on are compared.
            Assert.Equal(new[] { "Job name: Plan", "Job number: 7", "User: anna", "Cost centre: 42", "Total output: 2 prints, 0.43 ft²", " ", "Files:", " plan.pdf" }, lines.Skip(4));
        }

        [Fact]
        public void ASetSeparatorGrowsByTheLastTaskAndSpreadsLongListsOverPages()
        {
            _workflow.PrintJobSeparatorFields = LantavoSeparatorFields.SetNumber | LantavoSeparatorFields.FileNames;
            // In this mode the sheet length adds the last task's height to the base height.
            _workflow.SeparatorSheetHeightMode = LantavoSeparatorSheetHeightMode.WithJobInformation;
            // Sixty file names in the last task are enough to overflow one page.
            var printSet = PrintSet(Enumerable.Range(0, 60).Select(x => PrintObject("plan" + x + ".pdf", 1)).ToArray());

            // Only the last task's objects are passed, which is why the last line checked below is
            // plan59.
            LantavoSheetData sheet = _manager.CreateSetSeparator(_workflow, printSet.PrintTasks[1].PrintObjects, printSet, 7, 1);

            // 100 mm and the last task's 400 mm; a 210 mm page takes 26 lines, so the 67 lines need three pages.
            Assert.Equal((500d, 210d, 3), (sheet.Width, sheet.Height, sheet.PageCount));
            // The file name is built from the job id and the set number.
            var (document, lines) = ReadSheet(Path.Combine(_settingManager.ServerSetting.SheetDirectory, "SetSeparator_Job_7_Set_1.pdf"));
            Assert.Equal(3, document.PageCount);
            Assert.Equal(new[] { "Set separator sheet", " " }, lines.Take(2));
            Assert.Equal("Set index: 1 (sets: 2)", lines[4]);
            // The file names keep their input order, so the last line is the last object's name.
            Assert.Equal(" plan59.pdf", lines.Last());
        }
    }
}
