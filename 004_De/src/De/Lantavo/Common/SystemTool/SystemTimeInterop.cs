namespace De.Lantavo.Common.SystemTool
{
    using System;

    /// <summary>
    /// Converts times to the Win32 SYSTEMTIME and sets the system clock.
    /// </summary>
    public static class SystemTimeInterop
    {
        /// <summary>
        /// Converts a time zone transition to a SYSTEMTIME: a floating rule gives the week of the month (5 is the last) in Day.
        /// </summary>
        /// <param name="transitionTime">The transition time.</param>
        internal static SystemTime ToSystemTime(TimeZoneInfo.TransitionTime transitionTime)
        {
            var time = new SystemTime
            {
                Month = (ushort)transitionTime.Month,
                Hour = (ushort)transitionTime.TimeOfDay.Hour,
                Minute = (ushort)transitionTime.TimeOfDay.Minute,
                Second = (ushort)transitionTime.TimeOfDay.Second,
                Milliseconds = (ushort)transitionTime.TimeOfDay.Millisecond,
            };
            if (transitionTime.IsFixedDateRule)
            {
                time.Day = (ushort)transitionTime.Day;
            }
            else
            {
                time.DayOfWeek = (ushort)transitionTime.DayOfWeek;
                time.Day = (ushort)transitionTime.Week;
            }

            return time;
        }

        /// <summary>
        /// Converts a date to an absolute SYSTEMTIME.
        /// </summary>
        /// <param name="dateTime">The date.</param>
        internal static SystemTime ToSystemTimeForTimeZone(DateTime dateTime)
        {
            return new SystemTime
            {
                Year = (ushort)dateTime.Year,
                Month = (ushort)dateTime.Month,
                DayOfWeek = (ushort)dateTime.DayOfWeek,
                Day = (ushort)dateTime.Day,
                Hour = (ushort)dateTime.Hour,
                Minute = (ushort)dateTime.Minute,
                Second = (ushort)dateTime.Second,
                Milliseconds = (ushort)dateTime.Millisecond,
            };
        }

        /// <summary>
        /// Sets the system clock. The time is converted to UTC first.
        /// </summary>
        /// <param name="time">The new time.</param>
        public static void SetTime(DateTime time)
        {
            var systemTime = ToSystemTimeForTimeZone(time.ToUniversalTime());
            SystemTokenPrivilege.SetTokenPrivilege("SeSystemtimePrivilege");
            try
            {
                if (!NativeMethods.SetSystemTime(ref systemTime))
                {
                    Win32Functions.CheckWin32Error();
                }
            }
            finally
            {
                SystemTokenPrivilege.UnsetTokenPrivilege("SeSystemtimePrivilege");
            }
        }
    }
}
