namespace De.Lantavo.Server
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// Tells that the weekly schedule reached a power up or power down time.
    /// </summary>
    public class LantavoPowerUpDownTimerElapsedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event arguments.
        /// </summary>
        /// <param name="powerMode">Resume at a power up time, StatusChange at a power down time.</param>
        public LantavoPowerUpDownTimerElapsedEventArgs(PowerModes powerMode)
        {
            PowerMode = powerMode;
        }

        /// <summary>
        /// Gets Resume at a power up time and StatusChange at a power down time.
        /// </summary>
        public PowerModes PowerMode { get; }
    }
}
