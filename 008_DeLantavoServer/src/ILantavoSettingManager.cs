using System;
using System.Collections.Generic;
using System.Globalization;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Loads, caches and saves the settings of the server and applies network, domain, clock and
    /// culture changes to the machine.
    /// </summary>
    public interface ILantavoSettingManager
    {
        /// <summary>Occurs when the clock of the server was set.</summary>
        event EventHandler<EventArgs> ServerTimeChanged;

        /// <summary>Gets the kind of server.</summary>
        LantavoServerType ServerType { get; }

        /// <summary>Gets the data directory of the server.</summary>
        string ServerDataDirectory { get; }

        /// <summary>Gets the network settings of the machine.</summary>
        LantavoNetworkSetting NetworkSetting { get; }

        /// <summary>Gets the settings of the server, loaded on first use.</summary>
        LantavoServerSetting ServerSetting { get; }

        /// <summary>Gets the scan counter.</summary>
        LantavoScanCounter ScanCounter { get; }

        /// <summary>Gets or sets the firmware of the scanner.</summary>
        string ScannerFirmware { get; set; }

        /// <summary>Gets or sets the serial number of the scanner.</summary>
        string ScannerSerialNumber { get; set; }

        /// <summary>Gets the pixel size of each standard preview size.</summary>
        Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> StandardPreviewSizeDictionary { get; }

        /// <summary>Gets the culture of the texts the server makes.</summary>
        CultureInfo CurrentCulture { get; }

        /// <summary>Gets the number of waiting database tasks.</summary>
        int DatabaseTasksQueueCount { get; }

        /// <summary>Gives the card reader setting with its keys encrypted for the given public key.</summary>
        /// <param name="publicServerMasterKey">The public key of the receiver.</param>
        LantavoCardReaderSetting GetEncryptedCardReaderSettings(string publicServerMasterKey);

        /// <summary>Merges and saves a system setting and tells the clients.</summary>
        /// <param name="setting">The setting.</param>
        void UpdateSystemSetting(LantavoSystemSetting setting);

        /// <summary>Turns off clearing the PGF cache on the next start.</summary>
        void ResetClearPgfCacheOnStartup();

        /// <summary>Merges and saves a card reader setting and tells the clients.</summary>
        /// <param name="setting">The setting.</param>
        /// <param name="mergeMode">How the setting is merged.</param>
        void UpdateCardReaderSetting(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode);

        /// <summary>Merges and saves the scan counter and tells the clients.</summary>
        /// <param name="counter">The counter.</param>
        void UpdateScanCounter(LantavoScanCounter counter);

        /// <summary>Sets the firmware of the scanner and tells the clients.</summary>
        /// <param name="scannerFirmware">The firmware.</param>
        void UpdateScannerFirmware(string scannerFirmware);

        /// <summary>Sets the serial number of the scanner and tells the clients.</summary>
        /// <param name="scannerSerialNumber">The serial number.</param>
        void UpdateScannerSerialNumber(string scannerSerialNumber);

        /// <summary>Gives the clock and the time zones of the machine.</summary>
        LantavoTimeSetting RetrieveCurrentTimeSetting();

        /// <summary>Sets the clock and the time zone of the machine.</summary>
        /// <param name="time">The time.</param>
        /// <param name="timeZoneId">The id of the time zone.</param>
        void SetServerTime(DateTime time, string timeZoneId);

        /// <summary>Applies the network setting to the machine.</summary>
        /// <param name="setting">The setting.</param>
        LantavoSystemSettingResult SetNetworkSetting(LantavoNetworkSetting setting);

        /// <summary>Restarts the machine.</summary>
        void DoReboot();

        /// <summary>Tells whether the machine is in a domain, and the domain or work-group.</summary>
        (bool?, string) GetDomainInformation();

        /// <summary>Joins the machine to a domain or work-group.</summary>
        /// <param name="domainOrWorkgroupName">The domain or work-group.</param>
        /// <param name="secureUserSetting">The user allowed to join.</param>
        /// <param name="masterSecretDecryptionProvider">What decrypts the user's password.</param>
        LantavoWmiResult JoinDomainOrWorkgroup(string domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting, ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider);

        /// <summary>Takes the machine out of its domain.</summary>
        /// <param name="secureUserSetting">The user allowed to leave.</param>
        /// <param name="masterSecretDecryptionProvider">What decrypts the user's password.</param>
        LantavoWmiResult UnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting, ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider);
    }
}
