namespace De.Lantavo.Common.SystemTool
{
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helpers for Win32 calls.
    /// </summary>
    internal static class Win32Functions
    {
        /// <summary>
        /// Throws a <see cref="Win32Exception"/> when the last Win32 call set an error.
        /// </summary>
        internal static void CheckWin32Error()
        {
            var error = Marshal.GetLastWin32Error();
            if (error != 0)
            {
                throw new Win32Exception(error);
            }
        }
    }
}
