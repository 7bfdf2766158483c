/*
 * Contract for printer power state: it exposes the current state, accepts power mode changes,
 * state requests and last-activity times, and is disposable.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Server
{
    public interface ILantavoPowerSaveManager : IDisposable
    {
        LantavoPrinterPowerState PrinterPowerState { get; }

        void Initialize();

        void InformPowerModeChanged(LantavoPowerMode mode);

        [Obsolete("Not used anywhere")]
        void PowerSaveTimerReset();

        void ChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState);

        void SetLastActivityDateTime(DateTime lastActivityDateTime);
    }
}
