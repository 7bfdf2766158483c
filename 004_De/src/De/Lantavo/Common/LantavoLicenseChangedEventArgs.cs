namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// Event data of a change of the licence; the new state is read from the licence manager.
    /// </summary>
    public class LantavoLicenseChangedEventArgs : EventArgs
    {
    }
}
