namespace De.Lantavo.Common.SystemTool
{
    using System.Diagnostics;

    /// <summary>
    /// Enables and disables privileges of the current process token.
    /// </summary>
    internal static class SystemTokenPrivilege
    {
        private const uint TokenAdjustPrivileges = 0x0020;
        private const uint TokenQuery = 0x0008;
        private const int PrivilegeEnabled = 0x0002;

        /// <summary>
        /// Enables a privilege of the current process; the Win32 error is left for <see cref="Win32Functions.CheckWin32Error"/>.
        /// </summary>
        /// <param name="privilege">The name of the privilege, e.g. SeTimeZonePrivilege.</param>
        internal static void SetTokenPrivilege(string privilege)
        {
            AdjustPrivilege(privilege, PrivilegeEnabled);
        }

        /// <summary>
        /// Disables a privilege of the current process; the Win32 error is left for <see cref="Win32Functions.CheckWin32Error"/>.
        /// </summary>
        /// <param name="privilege">The name of the privilege, e.g. SeTimeZonePrivilege.</param>
        internal static void UnsetTokenPrivilege(string privilege)
        {
            AdjustPrivilege(privilege, 0);
        }

        private static void AdjustPrivilege(string privilege, int attributes)
        {
            using (var process = Process.GetCurrentProcess())
            {
                if (!NativeMethods.OpenProcessToken(process.Handle, TokenAdjustPrivileges | TokenQuery, out var token))
                {
                    return;
                }

                try
                {
                    var state = new NativeMethods.TokenPrivileges { PrivilegeCount = 1, Attributes = attributes };
                    if (NativeMethods.LookupPrivilegeValue(null, privilege, out state.Luid))
                    {
                        NativeMethods.AdjustTokenPrivileges(token, false, ref state, 0, System.IntPtr.Zero, System.IntPtr.Zero);
                    }
                }
                finally
                {
                    NativeMethods.CloseHandle(token);
                }
            }
        }
    }
}
