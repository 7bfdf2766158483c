// Stand-in for the native graphics engine ("GFF"): the callbacks and results it hands back.
namespace Lantavo.Stubs.Gff
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>Called when a page of a multipage separation is written; passed in the setup as a stdcall function pointer.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GffPageFinishedCallback([MarshalAs(UnmanagedType.LPWStr)] string pageFile, int pageIndex);

    /// <summary>The format of the rows the engine streams.</summary>
    public sealed class GffDataFormat
    {
        /// <summary>The width in pixels.</summary>
        public int Width { get; set; }

        /// <summary>The height in pixels.</summary>
        public int Height { get; set; }

        /// <summary>The horizontal resolution.</summary>
        public double DpiX { get; set; }

        /// <summary>The vertical resolution.</summary>
        public double DpiY { get; set; }

        /// <summary>Whether a row holds RGB; otherwise grey.</summary>
        public bool IsColor { get; set; }

        /// <summary>The bytes of one row.</summary>
        public int BytesPerLine { get; set; }
    }

    /// <summary>The callbacks of one engine call; any may be null.</summary>
    public sealed class GffCallbacks
    {
        /// <summary>The progress in percent.</summary>
        public Action<int> Progress { get; set; }

        /// <summary>The bits a pixel of the streamed rows (24 or 8); 0 streams nothing.</summary>
        public uint DataWidth { get; set; }

        /// <summary>The format of the rows, before the first row.</summary>
        public Action<GffDataFormat> DataInit { get; set; }

        /// <summary>A block of rows, and whether it is the last.</summary>
        public Action<byte[], bool> Data { get; set; }

        /// <summary>A print entry was put on the sheet (its id).</summary>
        public Action<long> Printed { get; set; }
    }

    /// <summary>A page the size detection found.</summary>
    public sealed class GffPageInfo
    {
        /// <summary>The index of the page.</summary>
        public int Index { get; set; }

        /// <summary>The width in millimetres.</summary>
        public double WidthMm { get; set; }

        /// <summary>The height in millimetres.</summary>
        public double HeightMm { get; set; }

        /// <summary>The width in pixels (raster only).</summary>
        public int WidthPixel { get; set; }

        /// <summary>The height in pixels (raster only).</summary>
        public int HeightPixel { get; set; }

        /// <summary>The horizontal resolution (raster only).</summary>
        public double DpiX { get; set; }

        /// <summary>The vertical resolution (raster only).</summary>
        public double DpiY { get; set; }

        /// <summary>Whether the file gives no resolution and the engine took its default.</summary>
        public bool DpiGuessed { get; set; }

        /// <summary>The bits a pixel as stored (raster only).</summary>
        public int Bits { get; set; }

        /// <summary>Whether the page has colour; null when not detected.</summary>
        public bool? IsColor { get; set; }
    }

    /// <summary>What the size detection found in a file.</summary>
    public sealed class GffFileInfo
    {
        /// <summary>The file type: png, jpg, bmp, gif, tif, pdf, ps.</summary>
        public string Type { get; set; }

        /// <summary>The pages.</summary>
        public List<GffPageInfo> Pages { get; } = new List<GffPageInfo>();
    }

    /// <summary>What is printed: the setup of one print object and its place on the sheet.</summary>
    public sealed class GffPrintEntry
    {
        /// <summary>The input setup.</summary>
        public string InputSetup { get; set; }

        /// <summary>The left of the object on the sheet in pixels.</summary>
        public long X { get; set; }

        /// <summary>The top of the object on the sheet in pixels.</summary>
        public long Y { get; set; }

        /// <summary>The id of the print object.</summary>
        public long Id { get; set; }
    }
}
