/*
 * Expands the placeholders of a notification message on top of the base expander's global ones.
 * The constructor only stores the dealer setting, the notification type, its numeric data and the
 * tier totals. FillPlaceholderExpansion first lets the base class fill its entries, then adds the
 * dealer name and phone, a tier summary and an event message built by GetEventMessage from the
 * stored notification type and data.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Helpers;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace De.Lantavo.Server
{
  /// <summary>
  /// Expands all <see cref="LantavoNotification"/> placeholders and the LANTAVO global ones.
  /// </summary>
  public class LantavoNotificationPlaceholderExpander : LantavoBasePlaceholderExpander
  {
    /// <summary>
    /// Notification types whose dealer phone placeholder gets the dealer's supplies number.
    /// </summary>
    private const LantavoNotificationTypes notificationsUsingDealerSuppliesNumber =
      LantavoNotificationTypes.NoPapers |
      LantavoNotificationTypes.UnknownColorant |
      LantavoNotificationTypes.WasteTonerBoxIsFull |
      LantavoNotificationTypes.WebCartridgeNewWebNeeded |
      LantavoNotificationTypes.LowOnInks |
      LantavoNotificationTypes.WebCartridgeOutOfWeb;

    /// <summary>
    /// Notification types whose dealer phone placeholder gets the dealer's service number.
    /// MeterReport and MaintenanceDue are routine events but still fall under this set.
    /// </summary>
    private const LantavoNotificationTypes notificationsUsingDealerServiceNumber =
      LantavoNotificationTypes.PaperJam |
      LantavoNotificationTypes.GeneralError |
      LantavoNotificationTypes.MeterReport |
      LantavoNotificationTypes.MaintenanceDue |
      LantavoNotificationTypes.HardwareError;

    private readonly LantavoDealerInfoSetting _dealerSetting;
    private readonly LantavoNotificationTypes _currentNotification;
    /// <summary>
    /// Extra value for the notification: a cartridge index for the toner types, and a value
    /// formatted into the text for NoPapers.
    /// </summary>
    private readonly long _currentNotificationData;
    private readonly IEnumerable<LantavoAccountingTierInfo> _totalTieredAccountingInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoNotificationPlaceholderExpander"/> class.
    /// </summary>
    public LantavoNotificationPlaceholderExpander(LantavoInstalledPrinter hostPrinter, LantavoNetworkSetting networkSetting, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture, LantavoDealerInfoSetting dealerSetting, LantavoNotificationTypes currentNotification, IEnumerable<LantavoAccountingTierInfo> totalTieredAccountingInfo, long currentNotificationData)
      : base(hostPrinter, networkSetting, jobData, scanCounter, currentCulture)
    {
      _dealerSetting = dealerSetting;
      _currentNotification = currentNotification;
      _currentNotificationData = currentNotificationData;
      _totalTieredAccountingInfo = totalTieredAccountingInfo;
    }

    /// <summary>
    /// Checks flags in a fixed order and returns the text for the first match, so a combined value
    /// such as MeterReport | PaperJam yields only the meter report text. Types matched by no branch
    /// give an empty string.
    /// </summary>
    private string GetEventMessage(LantavoNotificationTypes notificationType, long value)
    {
      if (notificationType.HasFlag(LantavoNotificationTypes.MeterReport))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_MeterReport_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.MaintenanceDue))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_MaintenanceReport_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.NewJobReceived))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_JobReceived_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.JobPrintFinish))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_JobDone_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.JobPrintError))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_JobError_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.PaperJam))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_PaperJam_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.WasteTonerBoxIsFull))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_WasteFull_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.WebCartridgeNewWebNeeded))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_WebNearEnd_Text");
      if (notificationType.HasFlag(LantavoNotificationTypes.WebCartridgeOutOfWeb))
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_WebEmpty_Text");
      // With no printer, the message stays empty and the generic error text is used.
      if (notificationType.HasFlag(LantavoNotificationTypes.GeneralError)
       || notificationType.HasFlag(LantavoNotificationTypes.HardwareError))
      {
        List<string> messages = new List<string>();
        string message = String.Empty;
        if (Printer != null)
        {
          LantavoOpenApiMachineStatus machineStatus = Printer.PrinterStateInfo.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.Status;
          if (machineStatus != null)
          {
            // Open API codes are tried first: error codes with prefix 'E' and door-open codes with
            // prefix 'U'.
            CurrentCulture.AddLocalizedOpenApiCodeMessage(messages, machineStatus.CodeError, 'E', false);
            CurrentCulture.AddLocalizedOpenApiCodeMessage(messages, machineStatus.CodeDoorOpen, 'U', true, "_EditorString_PrinterStatus");
          }

          // When the Open API status adds nothing, the printer's error state flags are localized
          // instead.
          if (messages.Any())
            message = String.Join(", ", messages);
          else
            message = CurrentCulture.GetLocalizedStringForFlagsEnum(Printer.PrinterStateInfo.State.Errors, LantavoLocalizationPurpose.Text);
        }
        if (!String.IsNullOrWhiteSpace(message))
          return CurrentCulture.GetLocalizedStringForFormatKey("_EditorText_NotificationGeneralErrorDetails", message);

        // GeneralError is checked first, so a value with both error flags gets the general error
        // text.
        if (notificationType.HasFlag(LantavoNotificationTypes.GeneralError))
          return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_GeneralError_Text");
        
        return CurrentCulture.GetLocalizedStringForKey("NotificationTypes_HardwareError_Text");
      }
      if (notificationType.HasFlag(LantavoNotificationTypes.UnknownColorant)
        || notificationType.HasFlag(LantavoNotificationTypes.LowOnInks))
      {
        string tonerName = String.Empty;
        if (Printer != null)
        {
          // The cartridge is matched by its Index against the notification data. If no cartridge
          // matches, a localized unknown-name text is used. With no printer, the name stays empty.
          LantavoColorantCartridge foundCartrige = Printer.PrinterStateInfo.ColorantCartridges.FirstOrDefault(x => x.Index == value);
          if (foundCartrige != null)
            tonerName = foundCartrige.Name;
          else
            tonerName = CurrentCulture.GetLocalizedStringForKey("NotificationTypes_TonerNameUnknown_Text");
        }
        // UnknownColorant uses the empty-toner text and LowOnInks the nearly-empty one.
        if (notificationType.HasFlag(LantavoNotificationTypes.UnknownColorant))
          return CurrentCulture.GetLocalizedStringForFormatKey("NotificationTypes_TonerEmpty_Text", tonerName);

        return CurrentCulture.GetLocalizedStringForFormatKey("NotificationTypes_TonerNearlyEmpty_Text", tonerName);
      }
      if (notificationType.HasFlag(LantavoNotificationTypes.NoPapers))
        return CurrentCulture.GetLocalizedStringForFormatKey("NotificationTypes_MediaEmpty_Text", value);
      return String.Empty;
    }

    /// <summary>
    /// See <see cref="LantavoBasePlaceholderExpander.FillPlaceholderExpansion"/>.
    /// </summary>
    protected override void FillPlaceholderExpansion(DateTime dateTimeNow)
    {
      // The base entries are filled first, so the assignments below replace any base entry with
      // the same key.
      base.FillPlaceholderExpansion(dateTimeNow);

      if (_dealerSetting != null)
      {
        ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_DealerName_Name] = _dealerSetting.Name;
        // HasFlag is true only when every bit of the current type lies in this set. A type
        // combining flags from both sets matches neither check, so no phone is set. A zero value
        // matches both, and the service number assigned later wins.
        if (notificationsUsingDealerSuppliesNumber
          .HasFlag(_currentNotification))
        {
          ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_DealerPhone_Name] = _dealerSetting.SuppliesNumber;
        }
        if (notificationsUsingDealerServiceNumber
          .HasFlag(_currentNotification))
        {
          ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_DealerPhone_Name] = _dealerSetting.ServiceNumber;
        }
      }

      // A null or empty tier list still sets the placeholder, to an empty string, so it is never
      // left unexpanded.
      if (_totalTieredAccountingInfo != null && _totalTieredAccountingInfo.Any())
      {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (LantavoAccountingTierInfo tier in _totalTieredAccountingInfo)
        {
          // The unit system is chosen again for each tier. The culture's fallback is replaced by
          // the first available system whose IsImperial is the opposite of the printer's IsMetric.
          LantavoUnitsInfo unitsInfo = LantavoConversion.GetFallbackSystem(CurrentCulture);
          if (Printer != null)
          {
            unitsInfo = LantavoConversion.AvailableSystems.FirstOrDefault(x => x.IsImperial == !Printer.IsMetric);
          }
          // Each tier adds one line ending in a newline, and the tier area is multiplied by one
          // million before formatting. For example, an area of 1.5 is passed as 1,500,000.
          stringBuilder.AppendLine($"{tier.TierEntry.DisplayName}: {unitsInfo.Area.MakeValueStringFromStandard(tier.Area * 1000 * 1000, false, CurrentCulture)}");
        }
        ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_TierInfo_Name] = stringBuilder.ToString();
      }
      else
      {
        ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_TierInfo_Name] = String.Empty;
      }

      // The event message is filled last from the stored type and data.
      ExpandedPlaceholders[LantavoCommonResource.NotificationPlaceholder_EventMessage_Name] = GetEventMessage(_currentNotification, _currentNotificationData);
    }
  }
}
