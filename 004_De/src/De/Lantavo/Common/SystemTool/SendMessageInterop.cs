namespace De.Lantavo.Common.SystemTool
{
    using System;

    /// <summary>
    /// Broadcasts window messages.
    /// </summary>
    internal static class SendMessageInterop
    {
        private const uint WmSettingChange = 0x001A;
        private const uint SmtoAbortIfHung = 0x0002;
        private static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);

        /// <summary>
        /// Tells all top-level windows that a system setting has changed (WM_SETTINGCHANGE).
        /// </summary>
        internal static void BroadcastSettingsChange()
        {
            NativeMethods.SendMessageTimeout(HwndBroadcast, WmSettingChange, UIntPtr.Zero, null, SmtoAbortIfHung, 1000, out _);
        }
    }
}
