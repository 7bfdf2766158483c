/*
 * Expands notification placeholders in a text using a printer, dealer data, an event type and an
 * event value. For ink events the value selects a cartridge by index. The dealer phone is the
 * supplies number for ink events and the service number for the others shown. Unknown placeholders
 * stay as written.
 */
namespace Lantavo.Tests.Server
{
    using System.Globalization;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using Xunit;

    public class NotificationPlaceholderTests
    {
        /// <summary>
        /// Black sits at index 2, so an event value of 2 names it and any other value names no
        /// cartridge.
        /// </summary>
        private static LantavoInstalledPrinter Printer()
        {
            var printer = new LantavoInstalledPrinter { DisplayName = "Plotter 1", PrinterStateInfo = new LantavoPrinterStateInfo() };
            printer.PrinterStateInfo.ProductInfo.SerialNumber = "55012345";
            printer.PrinterStateInfo.ColorantCartridges.Add(new LantavoColorantCartridge { Index = 2, Name = "Black" });
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi();
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter.TotalCounter = 1234;
            return printer;
        }

        /// <summary>
        /// Dealer supplies number 111 and service number 222 let the tests tell which one "[Dealer
        /// phone]" picked.
        /// </summary>
        private static string Expand(LantavoInstalledPrinter printer, LantavoNotificationTypes type, long value, string text) =>
            new LantavoNotificationPlaceholderExpander(printer, new LantavoNetworkSetting(), null, new LantavoScanCounter(), CultureInfo.InvariantCulture,
                new LantavoDealerInfoSetting { Name = "Dealer Ltd", SuppliesNumber = "111", ServiceNumber = "222" }, type, null, value).ExpandText(text);

        [Fact]
        public void ATextGetsThePrinterDealerAndEventValuesAndTheDealerPhoneFollowsTheEvent()
        {
            // Value 2 matches Black. The low-ink event takes the supplies number 111, "[Tier
            // info]" expands to nothing and "[Unknown]" is kept.
            Assert.Equal("Plotter 1 (55012345): The toner Black is nearly empty. Call Dealer Ltd at 111. [Unknown]",
                Expand(Printer(), LantavoNotificationTypes.LowOnInks, 2, "[Printer name] ([Serial number]): [Event] Call [Dealer] at [Dealer phone]. [Tier info][Unknown]"));
            // A paper jam takes the service number 222. The total counter is 1234, and counter A,
            // never set, is 0.
            Assert.Equal("222 Media jammed in the printer. 1234 0", Expand(Printer(), LantavoNotificationTypes.PaperJam, 0, "[Dealer phone] [Event] [Total counter] [Counter A]"));
            // Value 7 matches no cartridge index, so the name falls back to "unknown toner".
            Assert.Equal("The toner unknown toner is nearly empty.", Expand(Printer(), LantavoNotificationTypes.LowOnInks, 7, "[Event]"));
        }

        [Fact]
        public void AGeneralErrorNamesTheOpenApiCodesAndFallsBackToTheGenericText()
        {
            LantavoInstalledPrinter printer = Printer();
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.CodeError = 1234;
            // The OpenApi error code 1234 appears in the text as E1234.
            Assert.Equal("The printer reports an error: E1234", Expand(printer, LantavoNotificationTypes.GeneralError, 0, "[Event]"));
            // Without a printer the hardware error has no code to show and uses the generic
            // sentence.
            Assert.Equal("The printer reports a hardware error.", Expand(null, LantavoNotificationTypes.HardwareError, 0, "[Event]"));
        }
    }
}
