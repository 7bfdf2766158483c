namespace De.Lantavo.Client.Common.Controllers
{
    using System;

    /// <summary>
    /// Tells that DORRELOR Connect wants another licence key code.
    /// </summary>
    public class DesiredKeyCodeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event arguments.
        /// </summary>
        /// <param name="desiredKeyCode">The key code DORRELOR Connect wants.</param>
        public DesiredKeyCodeChangedEventArgs(string desiredKeyCode)
        {
            DesiredKeyCode = desiredKeyCode;
        }

        /// <summary>
        /// Gets the key code DORRELOR Connect wants.
        /// </summary>
        public string DesiredKeyCode { get; }
    }
}
