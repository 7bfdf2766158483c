using De.Lantavo.Common;
using System;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Keeps the licence key code installed on the server and its PSN. No decoder for key codes is
    /// part of the program, so no key code can be verified here: no feature is licensed, the licence
    /// is neither valid nor activated, whatever key code is given.
    /// </summary>
    public class LantavoLicenseManager : ILantavoLicenseManager
    {
        private readonly object _lock = new object();
        private LantavoKeyCodeData _licenseData = new LantavoKeyCodeData();
        private int _psn;

        /// <inheritdoc />
        public event EventHandler<LantavoLicenseChangedEventArgs> LicenseChanged;

        /// <inheritdoc />
        public int Psn
        {
            get { lock (_lock) { return _psn; } }
            set { lock (_lock) { _psn = value; } }
        }

        /// <summary>
        /// Always false: no key code can be verified.
        /// </summary>
        public bool IsValidLicense => false;

        /// <summary>
        /// Gets the key code as it was given.
        /// </summary>
        public LantavoKeyCodeData LicenseData
        {
            get { lock (_lock) { return _licenseData; } }
        }

        /// <summary>
        /// Reads the licence again from the key code kept and tells of it.
        /// </summary>
        public void UpdateLicense()
        {
            LantavoTracer.TraceInfo("License updated from the installed key code.");
            OnLicenseChanged();
        }

        /// <summary>
        /// Keeps the given key code and tells of the change.
        /// </summary>
        /// <param name="keyCode">The key code.</param>
        public void UpdateLicense(string keyCode)
        {
            lock (_lock)
            {
                _licenseData = new LantavoKeyCodeData { KeyCode = keyCode };
            }
            LantavoTracer.TraceInfo("Key code installed; it cannot be verified, so no feature is licensed.");
            OnLicenseChanged();
        }

        /// <summary>
        /// Always false: no key code can be verified.
        /// </summary>
        /// <param name="index">The index of the feature in the licence.</param>
        public bool IsFeatureLicensed(int index)
        {
            return false;
        }

        /// <summary>
        /// Always false: no key code can be verified.
        /// </summary>
        public bool IsActivated()
        {
            return false;
        }

        private void OnLicenseChanged()
        {
            LicenseChanged?.Invoke(this, new LantavoLicenseChangedEventArgs());
        }
    }
}
