/*
 * Checks the PDF extension methods on a real document. A helper builds a one-page report under a
 * chosen thread culture, saves it to memory and reopens it in import mode. The tests then read
 * back its page count, page size in points and info fields. The constructor registers the font
 * configuration resolver before any report is built, because CreatePage is handed the font name
 * "Arial".
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using De.Lantavo.Server;
    using Lantavo.Stubs.PdfFonts;
    using PdfSharp.Pdf;
    using PdfSharp.Pdf.IO;
    using Xunit;

    public sealed class PdfExtensionsTests
    {
        public PdfExtensionsTests()
        {
            LantavoFontConfigResolver.Register();
        }

        /// <summary>
        /// Builds a 120 by 40 pixel PNG filled with one colour, so the page gets a real image
        /// without a file on disk. The bytes are read only after Save has written the whole image
        /// to the stream.
        /// </summary>
        private static byte[] Logo()
        {
            using (var bitmap = new Bitmap(120, 40))
            using (var stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.SteelBlue);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static PdfDocument Report(string cultureName, string title)
        {
            // The culture is swapped only while the report is built, because the tests expect the
            // paper size to follow it. The finally block restores the previous culture even when
            // building throws.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(cultureName);
            try
            {
                using (var document = new PdfDocument())
                using (var stream = new MemoryStream())
                {
                    document.ApplyDocumentSettings("DORRELOR", title, "Meter report", null, new DateTime(2026, 3, 1, 8, 0, 0), "DORRELOR System K");
                    document.CreatePage(title, "Counter: 42\nArea: 2.5 m²", Logo(), "Arial", 20, 14, true);
                    document.Save(stream);
                    // Reopening the saved bytes makes the tests check what was written rather than
                    // the in-memory object. The reopened document reads from a fresh stream that
                    // is not disposed here, so it outlives the using block.
                    return PdfReader.Open(new MemoryStream(stream.ToArray()), PdfDocumentOpenMode.Import);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AReportIsOneTitledPageOfTheCulturesPaperSize()
        {
            PdfDocument metric = Report("de-DE", "Zählerstand");

            Assert.Equal(1, metric.PageCount);
            PdfPage page = metric.Pages[0];
            // 595 by 842 points is A4 and 612 by 792 is US Letter. The precision 0 compares the
            // values after rounding to whole points.
            Assert.Equal(595, page.Width.Point, 0);
            Assert.Equal(842, page.Height.Point, 0);
            Assert.Equal("Zählerstand", metric.Info.Title);
            Assert.Equal("DORRELOR", metric.Info.Author);
            Assert.Equal("DORRELOR System K", metric.Info.Creator);

            PdfDocument imperial = Report("en-US", "Meter report");
            Assert.Equal(1, imperial.PageCount);
            PdfPage letter = imperial.Pages[0];
            Assert.Equal(612, letter.Width.Point, 0);
            Assert.Equal(792, letter.Height.Point, 0);
        }

        [Fact]
        public void WithoutATitleNoDocumentSettingIsApplied()
        {
            // A title of one space counts as no title: author and subject are expected to stay
            // empty, yet a page is still created.
            PdfDocument document = Report("de-DE", " ");

            Assert.Equal(string.Empty, document.Info.Author);
            Assert.Equal(string.Empty, document.Info.Subject);
            Assert.Equal(1, document.PageCount);
        }
    }
}
