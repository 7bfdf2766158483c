namespace De.Lantavo.Common.SystemTool
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Win32 DYNAMIC_TIME_ZONE_INFORMATION structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DynamicTimeZoneInformation
    {
        /// <summary>
        /// The bias in minutes from local time to UTC.
        /// </summary>
        public int Bias;

        /// <summary>
        /// The name of the standard time.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string StandardName;

        /// <summary>
        /// The date of the change to standard time.
        /// </summary>
        public SystemTime StandardDate;

        /// <summary>
        /// The bias added during standard time.
        /// </summary>
        public int StandardBias;

        /// <summary>
        /// The name of the daylight saving time.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DaylightName;

        /// <summary>
        /// The date of the change to daylight saving time.
        /// </summary>
        public SystemTime DaylightDate;

        /// <summary>
        /// The bias added during daylight saving time.
        /// </summary>
        public int DaylightBias;

        /// <summary>
        /// The key name of the time zone in the registry.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string TimeZoneKeyName;

        /// <summary>
        /// Whether dynamic daylight saving time is disabled.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool DynamicDaylightTimeDisabled;
    }
}
