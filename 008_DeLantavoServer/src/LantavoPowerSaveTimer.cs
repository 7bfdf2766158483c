namespace De.Lantavo.Server
{
    using System;
    using System.Runtime.InteropServices;
    using De.Lantavo.Common;

    /// <summary>
    /// Suspends the controller (the machine the server runs on).
    /// </summary>
    public static class LantavoPowerSaveTimer
    {
        /// <summary>
        /// Suspends the machine through the Windows power management; elsewhere it only traces that
        /// the machine cannot be suspended.
        /// </summary>
        /// <returns>Whether the machine was suspended (and has resumed).</returns>
        public static bool SetSuspendState()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                LantavoTracer.TraceWarning("The controller cannot be suspended on this platform.");
                return false;
            }

            return SetSuspendState(false, false, false);
        }

        [DllImport("powrprof.dll", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
    }
}
