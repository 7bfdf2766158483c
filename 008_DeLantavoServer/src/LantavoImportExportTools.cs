namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using CsvHelper;
    using CsvHelper.Configuration;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Reads lists the server is seeded with from CSV files (one entry per line, comma separated, no header).
    /// </summary>
    public static class LantavoImportExportTools
    {
        /// <summary>
        /// Makes the path of a file in a folder whose name carries a suffix before its extension
        /// (<c>accounting_items.csv</c> with suffix <c>{0}</c> gives <c>accounting_items{0}.csv</c>).
        /// </summary>
        /// <param name="directory">The folder.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns>The path.</returns>
        public static string Combine(string directory, string fileName, string suffix)
        {
            return Path.Combine(directory, Path.GetFileNameWithoutExtension(fileName) + suffix + Path.GetExtension(fileName));
        }

        /// <summary>
        /// Reads the entries of a CSV file; a line the converter refuses (null or an exception) is left out.
        /// </summary>
        /// <typeparam name="T">The type of the entries.</typeparam>
        /// <param name="path">The file.</param>
        /// <param name="isCanceled">Asked before each line whether to stop; null never stops.</param>
        /// <param name="convert">Makes an entry from the fields of a line.</param>
        /// <returns>Whether the file was read to its end, the entries, whether it was canceled, and whether a line failed.</returns>
        public static (bool success, List<T> items, bool isCanceled, bool hasFailed) TryImportFromCsv<T>(string path, Func<bool> isCanceled, Func<string[], T> convert)
            where T : class
        {
            if (convert == null)
            {
                throw new ArgumentNullException(nameof(convert));
            }

            var items = new List<T>();
            var hasFailed = false;
            try
            {
                using (var reader = new StreamReader(path))
                using (var csv = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false }))
                {
                    while (csv.Read())
                    {
                        if (isCanceled?.Invoke() == true)
                        {
                            return (false, items, true, hasFailed);
                        }

                        T item = null;
                        try
                        {
                            item = convert(csv.Record);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
                        {
                            LantavoTracer.TraceExceptionMessageAndType(ex, "Line {0} of '{1}' not imported.", csv.Row, path);
                        }

                        if (item == null)
                        {
                            hasFailed = true;
                        }
                        else
                        {
                            items.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is CsvHelperException)
            {
                LantavoTracer.TraceException(ex);
                return (false, items, false, true);
            }

            return (true, items, false, hasFailed);
        }

        /// <summary>
        /// Makes an accounting item from the fields of a line: its name and, when given, its password.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <returns>The item; null for a line without a name.</returns>
        public static LantavoAccountingItem ConvertAccountingItemFromLine(string[] fields)
        {
            if (fields == null || fields.Length == 0 || string.IsNullOrWhiteSpace(fields[0]))
            {
                return null;
            }

            return new LantavoAccountingItem
            {
                DisplayName = fields[0].Trim(),
                Password = fields.Length > 1 && fields[1].Length != 0 ? fields[1] : null,
            };
        }
    }
}
