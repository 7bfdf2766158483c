namespace De.Lantavo.Common.Model
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The histogram as the graphics engine writes it into memory: 256 counts for each of three channels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LantavoHistogramStruct
    {
        /// <summary>
        /// The counts of the first channel (red, or L).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public int[] Red;

        /// <summary>
        /// The counts of the second channel (green, or a).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public int[] Green;

        /// <summary>
        /// The counts of the third channel (blue, or b).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public int[] Blue;
    }
}
