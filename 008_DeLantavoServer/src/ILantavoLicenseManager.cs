/*
 * Contract for license state: updating it with or without a key code, checking features by index
 * or activation, and the LicenseChanged event.
 */
using De.Lantavo.Common;
using System;

namespace De.Lantavo.Server
{
    public interface ILantavoLicenseManager
    {
        event EventHandler<LantavoLicenseChangedEventArgs> LicenseChanged;
        void UpdateLicense();
        void UpdateLicense(string keyCode);

        bool IsFeatureLicensed(int index);
        bool IsActivated();
        int Psn { get; set; }
        bool IsValidLicense { get; }
        LantavoKeyCodeData LicenseData { get; }
    }
}
