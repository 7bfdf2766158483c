using System;
using System.IO;
using De.Lantavo.Common.Model;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// The scan service of one scanner: sets the scanner up, runs a scan request and hands out its
    /// preview data and result.
    /// </summary>
    public interface ILantavoScanService
    {
        /// <summary>
        /// The scanner's last known status (firmware version and serial number).
        /// </summary>
        LantavoScannerStatus RetrieveScannerStatus();

        /// <summary>
        /// Ends the current scan and goes back to idle.
        /// </summary>
        /// <returns>Whether the scan had finished normally.</returns>
        bool CloseScan();

        /// <summary>
        /// Normalizes the scanner's light.
        /// </summary>
        /// <returns>Whether the scanner did it.</returns>
        bool LightNormalization();

        /// <summary>
        /// Resets the scanner while no scan is active.
        /// </summary>
        /// <returns>Whether the scanner was reset.</returns>
        bool ResetScanner();

        /// <summary>
        /// The image format of the running or finished scan.
        /// </summary>
        /// <exception cref="InvalidOperationException">If no scan is running or finished</exception>
        LantavoPreviewInfoResponse RetrievePreviewInfo();

        /// <summary>
        /// The stream the rows of the running or finished scan arrive on; null in other states.
        /// </summary>
        Stream RetrievePreviewStream();

        /// <summary>
        /// What the active scanner can do; empty without a scanner.
        /// </summary>
        LantavoScannerInformation RetrieveScannerInformation();

        /// <summary>
        /// The file of the finished scan.
        /// </summary>
        /// <exception cref="InvalidOperationException">If no scan has finished or failed</exception>
        LantavoScanResult RetrieveScanResult();

        /// <summary>
        /// The state of the scan.
        /// </summary>
        LantavoScanState RetrieveState();

        /// <summary>
        /// The error that ended the last scan; null for none.
        /// </summary>
        Exception RetrieveStateException();

        /// <summary>
        /// Makes a scanner the active one; null for none.
        /// </summary>
        /// <returns>Whether the scanner changed and is set up.</returns>
        bool SetActiveScanner(LantavoScannerInfo scanner);

        /// <summary>
        /// Sets the scanner's settings.
        /// </summary>
        /// <returns>Whether the settings were applied.</returns>
        bool SetScannerSetting(LantavoScannerSetting scannerSetting);

        /// <summary>
        /// Sets how the scanner finds the width of a sheet.
        /// </summary>
        /// <returns>Whether the scanner took it.</returns>
        bool SetWidthDetection(LantavoCutMode cutMode);

        /// <summary>
        /// Starts a scan while idle.
        /// </summary>
        /// <returns>Whether the scan was started.</returns>
        /// <exception cref="InvalidOperationException">If the service is not idle</exception>
        bool SetScanRequest(LantavoScanRequest scanRequest);
    }
}
