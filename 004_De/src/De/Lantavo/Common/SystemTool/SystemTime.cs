namespace De.Lantavo.Common.SystemTool
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Win32 SYSTEMTIME structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SystemTime
    {
        /// <summary>The year.</summary>
        public ushort Year;

        /// <summary>The month, 1 to 12.</summary>
        public ushort Month;

        /// <summary>The day of the week, 0 (Sunday) to 6.</summary>
        public ushort DayOfWeek;

        /// <summary>The day of the month, or for a transition rule the week of the month (5 is the last).</summary>
        public ushort Day;

        /// <summary>The hour.</summary>
        public ushort Hour;

        /// <summary>The minute.</summary>
        public ushort Minute;

        /// <summary>The second.</summary>
        public ushort Second;

        /// <summary>The millisecond.</summary>
        public ushort Milliseconds;
    }
}
