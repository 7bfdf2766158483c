// Stands in for the native graphics engine ("GFF"), which cannot be had here. It reads the setup
// strings the engine is given, reads the input files (raster files through System.Drawing; PDF and
// PostScript for their page count and media boxes, rendered as blank pages of that size), applies
// the filters it knows (cut, scale, rotate, mirror, border, frame, grey, dither, text, stamp, tiles), writes
// the files the setup names, fills the histogram buffer whose address the setup gives, and plays a
// scanner by yielding the rows of the image file the scanner job setup names (/scan_source, its
// pixels taken as scanned at /scan_dpi when given).
namespace Lantavo.Stubs.Gff
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// One loaded engine instance. Calls run one after the other on the caller's thread.
    /// </summary>
    public sealed class GffEngine : IDisposable
    {
        private static int _logCounter;
        private readonly string _debugPath;
        private readonly bool _verbose;
        private readonly object _callLock = new object();
        private StringBuilder _log;
        private volatile bool _interrupted;
        private string _scannerName;
        private int _scannerIndex = -1;
        private double _scannerMaxX;
        private double _scannerMaxY;
        private int _scannerBits = 24;
        private string _scanSource;
        private double _scanDpi;

        /// <summary>Loads the engine.</summary>
        /// <param name="engineDirectory">The directory of the engine; it must exist.</param>
        /// <param name="dataDirectory">The directory of the engine's data files.</param>
        /// <param name="debugPath">Where call logs go; null for the temp directory, empty for none.</param>
        /// <param name="verbose">Whether the logs name every parameter the engine skips.</param>
        public GffEngine(string engineDirectory, string dataDirectory, string debugPath, bool verbose)
        {
            if (string.IsNullOrEmpty(engineDirectory) || !Directory.Exists(engineDirectory))
            {
                throw new DirectoryNotFoundException("Graphics engine directory not found: " + engineDirectory);
            }

            DataDirectory = dataDirectory;
            _debugPath = debugPath == null ? Path.GetTempPath() : debugPath;
            _verbose = verbose;
        }

        /// <summary>Raised when the scanner reports its status (firmware version, serial number).</summary>
        public event Action<string, string> ScannerStatus;

        /// <summary>The directory of the engine's data files.</summary>
        public string DataDirectory { get; }

        /// <summary>The log of the last call; null when logging is off.</summary>
        public string LastLogFile { get; private set; }

        /// <summary>The error of the last failed call.</summary>
        public string LastError { get; private set; }

        /// <summary>Interrupts the running call; it stops after its current step and fails.</summary>
        public void Interrupt()
        {
            _interrupted = true;
        }

        /// <summary>Runs the input setup and then the output setup as one pipeline.</summary>
        /// <returns>Whether the call succeeded.</returns>
        public bool Call(string setupIn, string setupOut, GffCallbacks callbacks)
        {
            return Guarded(setupIn + Environment.NewLine + setupOut, () =>
            {
                var result = Run(GffSetup.Parse(setupIn + " " + setupOut), null, callbacks, 0, 100);
                Stream(result, callbacks);
            });
        }

        /// <summary>Prints: each entry's input setup is run and put on one sheet at its place, then the output setup runs on the sheet.</summary>
        /// <returns>Whether the call succeeded.</returns>
        public bool Print(IList<GffPrintEntry> entries, string setupOut, GffCallbacks callbacks)
        {
            return Guarded(string.Join(Environment.NewLine, entries.Select(e => e.InputSetup)) + Environment.NewLine + setupOut, () =>
            {
                var parts = new List<Tuple<GffPrintEntry, GffRaster>>();
                int step = 0;
                foreach (var entry in entries)
                {
                    var raster = Run(GffSetup.Parse(entry.InputSetup), null, callbacks, step * 80 / entries.Count, 80 / entries.Count);
                    parts.Add(Tuple.Create(entry, raster ?? throw new InvalidOperationException("Print object " + entry.Id + " gave no image")));
                    step++;
                }

                var first = parts[0].Item2;
                var sheet = new GffRaster((int)parts.Max(p => p.Item1.X + p.Item2.Width), (int)parts.Max(p => p.Item1.Y + p.Item2.Height), first.DpiX, first.DpiY);
                foreach (var part in parts)
                {
                    sheet.Paste(part.Item2, part.Item1.X, part.Item1.Y);
                }

                Log("sheet {0}x{1}", sheet.Width, sheet.Height);
                Run(GffSetup.Parse(setupOut), sheet, callbacks, 80, 20);
                foreach (var part in parts)
                {
                    callbacks?.Printed?.Invoke(part.Item1.Id);
                }
            });
        }

        /// <summary>Detects the type and pages of the file the setup names (/in=(/name=…) /detect=(/color=Y|N)).</summary>
        /// <param name="setup">The setup.</param>
        /// <param name="fileFound">Called with the type and page count before the pages are examined.</param>
        /// <param name="pageFound">Called with each page.</param>
        /// <returns>What was found; null when the call failed.</returns>
        public GffFileInfo Detect(string setup, Action<GffFileInfo> fileFound, Action<GffPageInfo> pageFound)
        {
            GffFileInfo info = null;
            bool ok = Guarded(setup, () =>
            {
                var parameters = GffSetup.Parse(setup);
                string fileName = Find(parameters, "in")?.Get("name") ?? throw new ArgumentException("No input file in setup");
                bool detectColor = Find(parameters, "detect")?.Get("color") == "Y";
                info = new GffFileInfo { Type = Sniff(fileName) };
                Log("type {0}", info.Type);
                if (info.Type == "pdf" || info.Type == "ps")
                {
                    var boxes = info.Type == "pdf" ? GffDocument.ReadPdfPages(fileName) : GffDocument.ReadPostscriptPages(fileName);
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        info.Pages.Add(new GffPageInfo { Index = i, WidthMm = boxes[i][0] * 25.4 / 72, HeightMm = boxes[i][1] * 25.4 / 72 });
                    }

                    fileFound?.Invoke(info);
                    info.Pages.ForEach(page => pageFound?.Invoke(page));
                    return;
                }

                using (var image = System.Drawing.Image.FromFile(fileName))
                {
                    int count = image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
                    for (int i = 0; i < count; i++)
                    {
                        info.Pages.Add(new GffPageInfo { Index = i });
                    }

                    fileFound?.Invoke(info);
                    for (int i = 0; i < count; i++)
                    {
                        image.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, i);
                        var page = info.Pages[i];
                        bool hasResolution = (image.Flags & (int)System.Drawing.Imaging.ImageFlags.HasRealDpi) != 0;
                        page.DpiGuessed = !hasResolution || image.HorizontalResolution <= 0;
                        page.DpiX = page.DpiGuessed ? 72 : image.HorizontalResolution;
                        page.DpiY = page.DpiGuessed ? 72 : image.VerticalResolution;
                        page.WidthPixel = image.Width;
                        page.HeightPixel = image.Height;
                        page.WidthMm = image.Width * 25.4 / page.DpiX;
                        page.HeightMm = image.Height * 25.4 / page.DpiY;
                        page.Bits = System.Drawing.Image.GetPixelFormatSize(image.PixelFormat);
                        if (detectColor)
                        {
                            page.IsColor = GffRaster.FromImage(image).HasColor();
                        }

                        Progress(new GffCallbacks(), 0, 0);
                        pageFound?.Invoke(page);
                    }
                }
            });
            return ok ? info : null;
        }

        /// <summary>Sets the scanner up from the general, scanner and job setups.</summary>
        public bool InitScanner(string general, string scanner, string job)
        {
            return Guarded(general + " " + scanner + " " + job, () =>
            {
                var generalGroup = Find(GffSetup.Parse(general), "general");
                _scannerIndex = (int)(generalGroup?.GetNumber("index", 0) ?? 0);
                _scannerName = generalGroup?.Get("name") ?? string.Empty;
                ApplyScannerSetup(scanner, job);
                ScannerStatus?.Invoke(typeof(GffEngine).Assembly.GetName().Version.ToString(), _scannerName + "#" + _scannerIndex.ToString(CultureInfo.InvariantCulture));
            });
        }

        /// <summary>Updates the scanner's mechanics setup.</summary>
        public bool UpdateScanner(string general, string scanner, string job)
        {
            return Guarded(general + " " + scanner + " " + job, () =>
            {
                RequireScanner();
                ApplyScannerSetup(scanner, job);
            });
        }

        /// <summary>Moves the scanner home.</summary>
        public bool ResetScanner() => Guarded("/reset", RequireScanner);

        /// <summary>Stops the scanner; without a scanner it does nothing.</summary>
        public bool StopScanner() => Guarded("/stop", () => Log("scanner {0} stopped", _scannerIndex));

        /// <summary>Normalizes the scanner's light.</summary>
        public bool LightNormalizationScanner() => Guarded("/light_normalization", RequireScanner);

        /// <summary>Scans: streams the rows of the scan source and writes them to the file the setup names (/out=(/name=…)).</summary>
        public bool Scan(string setup, GffCallbacks callbacks)
        {
            return Guarded(setup, () =>
            {
                RequireScanner();
                if (string.IsNullOrEmpty(_scanSource))
                {
                    throw new InvalidOperationException("No sheet in the scanner (no /scan_source set)");
                }

                var raster = GffRaster.Load(_scanSource, 0);
                if (_scanDpi > 0)
                {
                    raster.DpiX = raster.DpiY = _scanDpi;
                }

                long maxWidth = _scannerMaxX > 0 ? (long)Math.Round(_scannerMaxX / 25.4 * raster.DpiX) : raster.Width;
                long maxHeight = _scannerMaxY > 0 ? (long)Math.Round(_scannerMaxY / 25.4 * raster.DpiY) : raster.Height;
                raster = raster.Crop(0, 0, Math.Min(maxWidth, raster.Width), Math.Min(maxHeight, raster.Height));
                if (_scannerBits <= 8)
                {
                    raster.ToGray();
                }

                callbacks = callbacks ?? new GffCallbacks();
                callbacks.DataWidth = _scannerBits <= 8 ? 8u : 24u;
                Stream(raster, callbacks);
                string output = Find(GffSetup.Parse(setup), "out")?.Get("name");
                if (!string.IsNullOrEmpty(output))
                {
                    raster.Save(output, "pgf");
                }
            });
        }

        /// <summary>Unloads the engine.</summary>
        public void Dispose()
        {
            _interrupted = true;
        }

        private void ApplyScannerSetup(string scanner, string job)
        {
            var scannerGroup = Find(GffSetup.Parse(scanner), "scanner");
            _scannerMaxX = scannerGroup?.GetNumber("max_x_mm", 0) ?? 0;
            _scannerMaxY = scannerGroup?.GetNumber("max_y_mm", 0) ?? 0;
            _scannerBits = (int)(scannerGroup?.GetNumber("bits", 24) ?? 24);
            var jobGroup = Find(GffSetup.Parse(job), "job");
            _scanSource = jobGroup?.Get("scan_source") ?? _scanSource;
            _scanDpi = jobGroup?.GetNumber("scan_dpi", _scanDpi) ?? _scanDpi;
        }

        private void RequireScanner()
        {
            if (_scannerIndex < 0)
            {
                throw new InvalidOperationException("Scanner not initialized");
            }
        }

        private bool Guarded(string setup, Action action)
        {
            lock (_callLock)
            {
                _interrupted = false;
                _log = new StringBuilder();
                LastError = null;
                Log("setup: {0}", setup);
                bool ok;
                try
                {
                    action();
                    ok = true;
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    Log("error: {0}", ex);
                    ok = false;
                }

                LastLogFile = null;
                if (_debugPath.Length > 0)
                {
                    Directory.CreateDirectory(_debugPath);
                    LastLogFile = Path.Combine(_debugPath, "gff_" + Environment.TickCount.ToString("x8", CultureInfo.InvariantCulture) + "_" + Interlocked.Increment(ref _logCounter).ToString(CultureInfo.InvariantCulture) + ".log");
                    File.WriteAllText(LastLogFile, _log.ToString());
                }

                return ok;
            }
        }

        private void Log(string format, params object[] args)
        {
            _log.AppendLine(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        private static GffParameter Find(IEnumerable<GffParameter> parameters, string name) => parameters.FirstOrDefault(p => p.Name == name);

        private static string Sniff(string fileName)
        {
            var head = new byte[8];
            using (var stream = File.OpenRead(fileName))
            {
                stream.Read(head, 0, head.Length);
            }

            string text = Encoding.ASCII.GetString(head);
            if (head[0] == 0x89 && text.Substring(1, 3) == "PNG") return "png";
            if (head[0] == 0xFF && head[1] == 0xD8) return "jpg";
            if (text.StartsWith("GIF8", StringComparison.Ordinal)) return "gif";
            if (text.StartsWith("BM", StringComparison.Ordinal)) return "bmp";
            if (text.StartsWith("II*\0", StringComparison.Ordinal) || text.StartsWith("MM\0*", StringComparison.Ordinal)) return "tif";
            if (text.StartsWith("%PDF", StringComparison.Ordinal)) return "pdf";
            if (text.StartsWith("%!", StringComparison.Ordinal)) return "ps";
            throw new InvalidDataException("Unknown file format: " + fileName);
        }

        private void Progress(GffCallbacks callbacks, int start, int span)
        {
            if (_interrupted)
            {
                throw new OperationCanceledException("Interrupted");
            }

            callbacks?.Progress?.Invoke(start + span);
        }

        private void Stream(GffRaster raster, GffCallbacks callbacks)
        {
            if (raster == null || callbacks == null || callbacks.DataWidth == 0 || (callbacks.Data == null && callbacks.DataInit == null))
            {
                return;
            }

            bool color = callbacks.DataWidth >= 24;
            int bytesPerLine = color ? raster.Width * 3 : raster.Width;
            callbacks.DataInit?.Invoke(new GffDataFormat { Width = raster.Width, Height = raster.Height, DpiX = raster.DpiX, DpiY = raster.DpiY, IsColor = color, BytesPerLine = bytesPerLine });
            const int RowsPerBlock = 64;
            for (int top = 0; top < raster.Height; top += RowsPerBlock)
            {
                int rows = Math.Min(RowsPerBlock, raster.Height - top);
                var block = new byte[rows * bytesPerLine];
                for (int i = 0; i < rows * raster.Width; i++)
                {
                    int source = (top * raster.Width + i) * 3;
                    if (color)
                    {
                        Array.Copy(raster.Pixels, source, block, i * 3, 3);
                    }
                    else
                    {
                        block[i] = (byte)((raster.Pixels[source] * 299 + raster.Pixels[source + 1] * 587 + raster.Pixels[source + 2] * 114) / 1000);
                    }
                }

                callbacks.Data?.Invoke(block, top + rows >= raster.Height);
            }
        }

        private GffRaster Run(List<GffParameter> parameters, GffRaster raster, GffCallbacks callbacks, int start, int span)
        {
            string inputName = null;
            string writerType = null;
            string outputSpace = "rgb";
            for (int index = 0; index < parameters.Count; index++)
            {
                var p = parameters[index];
                Log("step {0}", p.Name);
                switch (p.Name)
                {
                    case "in":
                        inputName = p.Get("name");
                        break;
                    case "reader":
                        string type = p.Get("type");
                        if (type == "dwf" || type == "hpgl")
                        {
                            throw new NotSupportedException("The engine stand-in reads no " + type + " files");
                        }

                        raster = GffRaster.Load(inputName, p.Has("use_first_index") ? 0 : (int)p.GetNumber("index", 0));
                        raster = Cut(raster, p);
                        break;
                    case "gs":
                        raster = Postscript(p, callbacks);
                        break;
                    case "in_dummy":
                        raster = new GffRaster((int)p.GetNumber("len", 1), (int)p.GetNumber("lin", 1), 0, 0);
                        break;
                    case "win_label":
                        raster = Require(raster, p).DrawText(p.Get("text"), p.GetNumber("size", 12), true, 0);
                        break;
                    case "stamp":
                        raster = Require(raster, p).DrawText(p.Get("text"), p.GetNumber("size", 12), false, p.GetNumber("angle", 0));
                        break;
                    case "config":
                        raster = Config(raster, p);
                        break;
                    case "color_space":
                        outputSpace = p.Get("output") ?? (p.Value ?? string.Empty).Replace("output=", string.Empty);
                        if (raster != null && (outputSpace == "gray" || outputSpace == "grey"))
                        {
                            raster.ToGray();
                        }

                        break;
                    case "rotate":
                        // The engine's angle turns counterclockwise.
                        raster = Require(raster, p).Rotate(360 - (int)p.GetNumber("angle", 0));
                        break;
                    case "mirror_x":
                        raster = Require(raster, p).Mirror(true);
                        break;
                    case "mirror_y":
                        raster = Require(raster, p).Mirror(false);
                        break;
                    case "border":
                        raster = Require(raster, p).AddBorder((int)p.GetNumber("t", 0), (int)p.GetNumber("l", 0), (int)p.GetNumber("r", 0), (int)p.GetNumber("b", 0));
                        break;
                    case "scale":
                        raster = Scale(Require(raster, p), p);
                        break;
                    case "skip_x":
                        raster = Require(raster, p).Crop((long)p.GetNumber("offset", 0), 0, (long)p.GetNumber("len", raster.Width), raster.Height);
                        break;
                    case "skip_y":
                        raster = Require(raster, p).Crop(0, (long)p.GetNumber("offset", 0), raster.Width, (long)p.GetNumber("lin", raster.Height));
                        break;
                    case "frame":
                        Require(raster, p).DrawFrame();
                        break;
                    case "skip":
                        // Forces the size of the image: cut or filled with white.
                        raster = Require(raster, p).Crop(0, 0, p.GetNumber("len", 0) > 0 ? (long)p.GetNumber("len", 0) : raster.Width, p.GetNumber("lin", 0) > 0 ? (long)p.GetNumber("lin", 0) : raster.Height);
                        break;
                    case "statistics":
                        Statistics(Require(raster, p), p, outputSpace == "labu");
                        break;
                    case "out_file":
                        Require(raster, p).Save(p.Get("name"), null);
                        break;
                    case "writer":
                        writerType = p.Get("type");
                        break;
                    case "out":
                        Require(raster, p).Save(p.Get("name"), writerType);
                        break;
                    case "tpipe":
                        var copy = Require(raster, p).Crop(0, 0, raster.Width, raster.Height);
                        Run(p.Group ?? new List<GffParameter>(), copy, null, 0, 0);
                        break;
                    case "plotter":
                        Plot(Require(raster, p), p);
                        break;
                    default:
                        if (_verbose)
                        {
                            Log("skipped {0}", p.Name);
                        }

                        break;
                }

                Progress(callbacks, start, span * (index + 1) / parameters.Count);
            }

            return raster;
        }

        private static GffRaster Require(GffRaster raster, GffParameter parameter)
        {
            return raster ?? throw new InvalidOperationException("No image before /" + parameter.Name);
        }

        private static GffRaster Cut(GffRaster raster, GffParameter p)
        {
            // A length of zero (or none) keeps the whole width or height.
            long width = (long)p.GetNumber("cut_len", 0);
            long height = (long)p.GetNumber("cut_lin", 0);
            if (width <= 0 && height <= 0)
            {
                return raster;
            }

            return raster.Crop((long)p.GetNumber("cut_x", 0), (long)p.GetNumber("cut_y", 0), width > 0 ? width : raster.Width, height > 0 ? height : raster.Height);
        }

        private static GffRaster Config(GffRaster raster, GffParameter p)
        {
            if (p.Group == null)
            {
                // "/config=dpi=96": one setting given as its value.
                var pair = (p.Value ?? string.Empty).Split('=');
                p = new GffParameter { Name = p.Name, Group = new List<GffParameter> { new GffParameter { Name = pair[0], Value = pair.Length > 1 ? pair[1] : null } } };
            }

            if (raster == null)
            {
                return null;
            }

            double dpiX = p.GetNumber("x_dpi", p.GetNumber("dpi_x", p.GetNumber("dpi", 0)));
            double dpiY = p.GetNumber("y_dpi", p.GetNumber("dpi_y", p.GetNumber("dpi", dpiX)));
            if (dpiX > 0 && dpiY > 0)
            {
                // An image of known resolution is resampled to the one asked for; one of unknown
                // resolution takes it as it is.
                if (raster.DpiX > 0 && raster.DpiY > 0 && !p.Has("dpi") && (Math.Abs(raster.DpiX - dpiX) > 0.01 || Math.Abs(raster.DpiY - dpiY) > 0.01))
                {
                    raster = raster.Resize((int)Math.Round(raster.Width * dpiX / raster.DpiX), (int)Math.Round(raster.Height * dpiY / raster.DpiY));
                }

                raster.DpiX = dpiX;
                raster.DpiY = dpiY;
            }

            double bits = p.GetNumber("bits", 0);
            if (bits == 1)
            {
                raster.Dither(p.GetNumber("planes", 1) == 1);
            }
            else if (bits == 8 && p.GetNumber("planes", 1) == 1)
            {
                raster.ToGray();
            }

            return raster;
        }

        private static GffRaster Scale(GffRaster raster, GffParameter p)
        {
            double factorX, factorY;
            if (p.Has("max_len") || p.Has("max_lin"))
            {
                factorX = p.GetNumber("max_len", raster.Width) / raster.Width;
                factorY = p.GetNumber("max_lin", raster.Height) / raster.Height;
                if (p.Has("prop"))
                {
                    factorX = factorY = Math.Min(1, Math.Min(factorX, factorY));
                }
            }
            else
            {
                factorX = p.GetNumber("x_factor", p.GetNumber("factor", 1));
                factorY = p.GetNumber("y_factor", p.GetNumber("factor", 1));
            }

            if (Math.Abs(factorX - 1) < 1e-9 && Math.Abs(factorY - 1) < 1e-9)
            {
                return raster;
            }

            return raster.Resize((int)Math.Round(raster.Width * factorX), (int)Math.Round(raster.Height * factorY));
        }

        private GffRaster Postscript(GffParameter p, GffCallbacks callbacks)
        {
            string fileName = p.Get("in");
            var pages = Sniff(fileName) == "pdf" ? GffDocument.ReadPdfPages(fileName) : GffDocument.ReadPostscriptPages(fileName);
            double dpiX = p.GetNumber("x_dpi", 72);
            double dpiY = p.GetNumber("y_dpi", dpiX);
            Func<int, GffRaster> render = index => new GffRaster((int)Math.Round(pages[index][0] / 72 * dpiX), (int)Math.Round(pages[index][1] / 72 * dpiY), dpiX, dpiY);
            if (p.Get("pages") == "all")
            {
                string prototype = p.Get("n_out_prototype") ?? throw new ArgumentException("No /n_out_prototype for the page files");
                string pointer = p.Get("f_page_finished_stdcall");
                var pageFinished = string.IsNullOrEmpty(pointer) ? null
                    : Marshal.GetDelegateForFunctionPointer<GffPageFinishedCallback>(new IntPtr(long.Parse(pointer, CultureInfo.InvariantCulture)));
                for (int i = 0; i < pages.Count; i++)
                {
                    string pageFile = Path.Combine(Path.GetDirectoryName(prototype), Path.GetFileNameWithoutExtension(prototype) + "_" + i.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(prototype));
                    render(i).Save(pageFile, "pgf");
                    Log("page {0}: {1}", i, pageFile);
                    pageFinished?.Invoke(pageFile, i);
                    Progress(callbacks, 0, 100 * (i + 1) / pages.Count);
                }

                return null;
            }

            int page = (int)p.GetNumber("index", 0);
            if (page < 0 || page >= pages.Count)
            {
                throw new ArgumentOutOfRangeException("index", "No page " + page + " in " + fileName);
            }

            return Cut(render(page), p);
        }

        private static void Statistics(GffRaster raster, GffParameter p, bool lab)
        {
            string address = p.Get("stat") ?? throw new ArgumentException("No /stat address");
            var counts = new int[3 * 256];
            for (int i = 0; i < raster.Pixels.Length; i += 3)
            {
                int r = raster.Pixels[i], g = raster.Pixels[i + 1], b = raster.Pixels[i + 2];
                if (lab)
                {
                    ToLab(r, g, b, out r, out g, out b);
                }

                counts[r]++;
                counts[256 + g]++;
                counts[512 + b]++;
            }

            Marshal.Copy(counts, 0, new IntPtr(long.Parse(address, NumberStyles.HexNumber, CultureInfo.InvariantCulture)), counts.Length);
        }

        private static void ToLab(int red, int green, int blue, out int l, out int a, out int b)
        {
            Func<int, double> linear = c => { double v = c / 255.0; return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4); };
            double rl = linear(red), gl = linear(green), bl = linear(blue);
            double x = (0.4124 * rl + 0.3576 * gl + 0.1805 * bl) / 0.95047;
            double y = 0.2126 * rl + 0.7152 * gl + 0.0722 * bl;
            double z = (0.0193 * rl + 0.1192 * gl + 0.9505 * bl) / 1.08883;
            Func<double, double> f = t => t > 0.008856 ? Math.Pow(t, 1.0 / 3) : 7.787 * t + 16.0 / 116;
            double fx = f(x), fy = f(y), fz = f(z);
            l = Clamp((116 * fy - 16) * 255 / 100);
            a = Clamp(500 * (fx - fy) + 128);
            b = Clamp(200 * (fy - fz) + 128);
        }

        private static int Clamp(double value) => (int)Math.Max(0, Math.Min(255, Math.Round(value)));

        private void Plot(GffRaster sheet, GffParameter p)
        {
            string directory = p.Get("directory");
            if (string.IsNullOrEmpty(directory))
            {
                throw new NotSupportedException("The engine stand-in prints only into a folder (/directory)");
            }

            string job = p.Get("job_name");
            string baseName = string.IsNullOrEmpty(job) ? "print" : string.Concat(job.Split(Path.GetInvalidFileNameChars()));
            string fileName = Path.Combine(directory, baseName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".tif");
            sheet.Save(fileName, "tif");
            Log("printed {0}", fileName);
            string returnInfo = p.Get("return_info_file");
            if (!string.IsNullOrEmpty(returnInfo))
            {
                File.WriteAllText(returnInfo, string.Format(CultureInfo.InvariantCulture, "/file=\"{0}\" /len={1} /lin={2} /x_dpi={3} /y_dpi={4}", fileName, sheet.Width, sheet.Height, sheet.DpiX, sheet.DpiY));
            }
        }
    }
}
