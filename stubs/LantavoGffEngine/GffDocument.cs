// Stand-in for the native graphics engine ("GFF"): what it reads off PDF and PostScript files.
namespace Lantavo.Stubs.Gff
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The pages of a PDF or PostScript file with their media boxes in points; the content is not rendered.
    /// </summary>
    public static class GffDocument
    {
        private static readonly Regex PdfObject = new Regex(@"(\d+)\s+\d+\s+obj\b(.*?)\bendobj", RegexOptions.Singleline);
        private static readonly Regex PdfPageType = new Regex(@"/Type\s*/Page(?![a-zA-Z])");
        private static readonly Regex PdfPagesType = new Regex(@"/Type\s*/Pages\b");
        private static readonly Regex PdfMediaBox = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
        private static readonly Regex PsBox = new Regex(@"^%%(?:HiRes)?BoundingBox:\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)", RegexOptions.Multiline);
        private static readonly Regex PsMedia = new Regex(@"^%%DocumentMedia:\s*\S+\s+([\d.]+)\s+([\d.]+)", RegexOptions.Multiline);
        private static readonly Regex PsPages = new Regex(@"^%%Pages:\s*(\d+)", RegexOptions.Multiline);
        private static readonly Regex PsPage = new Regex(@"^%%Page:", RegexOptions.Multiline);

        /// <summary>The media boxes (width, height in points) of the pages of a PDF file.</summary>
        public static List<double[]> ReadPdfPages(string fileName)
        {
            string text = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(fileName));
            double[] inherited = null;
            var pages = new List<double[]>();
            foreach (Match match in PdfObject.Matches(text))
            {
                string body = match.Groups[2].Value;
                Match box = PdfMediaBox.Match(body);
                if (PdfPagesType.IsMatch(body))
                {
                    if (box.Success && inherited == null)
                    {
                        inherited = ToSize(box);
                    }
                }
                else if (PdfPageType.IsMatch(body))
                {
                    pages.Add(box.Success ? ToSize(box) : null);
                }
            }

            for (int i = 0; i < pages.Count; i++)
            {
                pages[i] = pages[i] ?? inherited ?? throw new InvalidDataException("Page " + i + " of " + fileName + " has no media box");
            }

            if (pages.Count == 0)
            {
                throw new InvalidDataException("No pages found in " + fileName);
            }

            return pages;
        }

        /// <summary>The page sizes (width, height in points) of a PostScript file, from its DSC comments.</summary>
        public static List<double[]> ReadPostscriptPages(string fileName)
        {
            string text = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(fileName));
            double[] size;
            Match media = PsMedia.Match(text);
            Match box = PsBox.Match(text);
            if (media.Success)
            {
                size = new[] { Number(media.Groups[1].Value), Number(media.Groups[2].Value) };
            }
            else if (box.Success)
            {
                size = ToSize(box);
            }
            else
            {
                throw new InvalidDataException("No page size found in " + fileName);
            }

            Match count = PsPages.Match(text);
            int pages = count.Success ? int.Parse(count.Groups[1].Value, CultureInfo.InvariantCulture) : Math.Max(1, PsPage.Matches(text).Count);
            var result = new List<double[]>();
            for (int i = 0; i < pages; i++)
            {
                result.Add(size);
            }

            return result;
        }

        private static double[] ToSize(Match box)
        {
            return new[]
            {
                Math.Abs(Number(box.Groups[3].Value) - Number(box.Groups[1].Value)),
                Math.Abs(Number(box.Groups[4].Value) - Number(box.Groups[2].Value)),
            };
        }

        private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
