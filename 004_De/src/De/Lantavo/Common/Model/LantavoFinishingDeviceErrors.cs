namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The errors of a finishing device (folder).
    /// </summary>
    [Flags]
    public enum LantavoFinishingDeviceErrors
    {
        /// <summary>No error.</summary>
        None = 0,
    }
}
