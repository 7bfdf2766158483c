namespace De.Lantavo.Common.SystemTool
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    /// <summary>
    /// The DynamicTimeZoneInterop class provides methods that allow changing the dynamic time zone information in Windows. It is especially useful for testing functionality in Windows where time zone effects are complicated, such as daylight saving time.
    /// </summary>
    public static class DynamicTimeZoneInterop
    {
        /// <summary>
        /// Sets the dynamic time zone information. The time zone is set system wide. This method may fail if the caller does not have sufficient privileges to change the timezone.
        /// </summary>
        /// <param name="timeZoneInfo">The TimeZoneInfo to be set as the dynamic time zone information. </param>
        [ExcludeFromCodeCoverage]
        public static void SetDynamicTimeZone(TimeZoneInfo timeZoneInfo)
        {
            // The extension method below throws ArgumentNullException for a null zone before any
            // privilege is changed.
            SetDynamicTimeZone(timeZoneInfo.ToDynamicTimeZoneInformation());
        }

        /// <summary>
        /// Sets the dynamic time zone information. The time zone is set system wide. This method may fail if the caller does not have sufficient privileges to change the timezone.
        /// </summary>
        /// <param name="dynamicTimeZoneInfo">The <see cref="DynamicTimeZoneInformation"/> to be set as the dynamic time zone information.</param>
        internal static void SetDynamicTimeZone(DynamicTimeZoneInformation dynamicTimeZoneInfo)
        {
            // Set privileges
            SystemTokenPrivilege.SetTokenPrivilege("SeTimeZonePrivilege");
            // Checked right after the call, so a failure to get the privilege stops here before
            // the zone is touched.
            Win32Functions.CheckWin32Error();

            // The finally block always drops SeTimeZonePrivilege again, even when the native call
            // or the error check throws.
            try
            {
                if (!NativeMethods.SetDynamicTimeZoneInformation(ref dynamicTimeZoneInfo))
                {
                    Win32Functions.CheckWin32Error();
                }
                else
                {
                    SendMessageInterop.BroadcastSettingsChange();

                    // Clear cached time zone info in .Net classes
                    CultureInfo.CurrentCulture.ClearCachedData();
                    // Without clearing both caches, .NET in this process keeps reporting the old
                    // zone after the change.
                    TimeZoneInfo.ClearCachedData();
                }
            }
            finally
            {
                // Unset priviliges
                SystemTokenPrivilege.UnsetTokenPrivilege("SeTimeZonePrivilege");
                // An error here is raised from the finally block, and it replaces any exception
                // already in flight.
                Win32Functions.CheckWin32Error();
            }
        }

        /// <summary>
        /// Converts <see cref="TimeZoneInfo"/> to <see cref="DynamicTimeZoneInformation"/> instance.
        /// </summary>
        /// <param name="timeZoneInfo">The dynamic time zone information.</param>
        internal static DynamicTimeZoneInformation ToDynamicTimeZoneInformation(this TimeZoneInfo timeZoneInfo)
        {
            // Check for illegal input
            if (timeZoneInfo == null)
            {
                // Checked first, because every later step dereferences the zone.
                throw new ArgumentNullException(nameof(timeZoneInfo));
            }

            // Fields not set below keep their default values.
            var zoneInfo = new DynamicTimeZoneInformation();

            // Initial values
            zoneInfo.Bias = -(int)timeZoneInfo.BaseUtcOffset.TotalMinutes;

            // For zones without daylight saving this is an empty array, which routes to the else
            // branch below.
            TimeZoneInfo.AdjustmentRule[] adjustRules = timeZoneInfo.GetAdjustmentRules();

            // Do we have rules and does the time zone support daylight time?
            if (timeZoneInfo.SupportsDaylightSavingTime && adjustRules.Length != 0)
            {
                // Bias fields use the Win32 sign convention, minutes subtracted from local time to
                // get UTC. A one-hour DaylightDelta gives a DaylightBias of -60.
                zoneInfo.DaylightName = timeZoneInfo.DaylightName;
                zoneInfo.DaylightBias = -(int)adjustRules[0].DaylightDelta.TotalMinutes;
                // Only the first rule's delta is used for DaylightBias, even when several rules
                // exist.
                zoneInfo.DynamicDaylightTimeDisabled = false;

                // Find rule which is still active
                foreach (var rule in adjustRules)
                {
                    // A rule counts as active when the current local time lies within its start
                    // and end dates, both ends included.
                    if (DateTime.Now >= rule.DateStart && DateTime.Now <= rule.DateEnd)
                    {
                        // Only the first matching rule is used.
                        zoneInfo.DaylightDate = SystemTimeInterop.ToSystemTime(rule.DaylightTransitionStart);
                        zoneInfo.StandardDate = SystemTimeInterop.ToSystemTime(rule.DaylightTransitionEnd);

                        // Stops at the first matching rule.
                        break;
                    }
                }
            }
            else
            {
                // No daylight saving
                zoneInfo.DaylightName = "";
                // Tells Windows not to apply dynamic daylight rules for this zone.
                zoneInfo.DynamicDaylightTimeDisabled = true;
            }

            zoneInfo.StandardName = timeZoneInfo.StandardName;
            // The zone's Id is the name of its registry zone key.
            zoneInfo.TimeZoneKeyName = timeZoneInfo.Id;

            // DaylightBias and DaylightDate stay zero in the no-daylight case.
            return zoneInfo;
        }
    }
}
