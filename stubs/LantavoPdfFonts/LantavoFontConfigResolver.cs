// Stands in for the Windows fonts that PDFsharp finds on Windows: its Core build (the one served for
// .NET Framework) resolves no font on Linux by itself, so this resolver asks fontconfig (fc-match) for
// the font file closest to the family, weight and slant asked for, as Windows substitutes a font it lacks.
namespace Lantavo.Stubs.PdfFonts
{
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using PdfSharp.Fonts;

    /// <summary>
    /// A PDFsharp font resolver over the fonts of this machine, found with fontconfig.
    /// </summary>
    public sealed class LantavoFontConfigResolver : IFontResolver
    {
        private static readonly object Lock = new object();
        private readonly ConcurrentDictionary<string, string> _files = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Makes PDFsharp resolve its fonts here unless another resolver is set already.
        /// </summary>
        public static void Register()
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new LantavoFontConfigResolver();
                }
            }
        }

        /// <inheritdoc />
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string pattern = familyName + (bold ? ":weight=bold" : string.Empty) + (italic ? ":slant=italic" : string.Empty);
            string file = _files.GetOrAdd(pattern, Match);
            return string.IsNullOrEmpty(file) ? null : new FontResolverInfo(file);
        }

        /// <inheritdoc />
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }

        private static string Match(string pattern)
        {
            var start = new ProcessStartInfo("fc-match", "-f \"%{file}\" \"" + pattern.Replace("\"", string.Empty) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                string file = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return process.ExitCode == 0 && File.Exists(file) ? file : null;
            }
        }
    }
}
