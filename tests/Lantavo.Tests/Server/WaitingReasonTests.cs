/*
 * Tests the waiting reasons for a job on an available printer with one installed roll feeder. The
 * roll holds media 5, 914 wide, with 50000 mm of paper, and the printable margins are 5 on each
 * side. The reasons start from Paused and pass through the ready check, then the printable check.
 */
namespace Lantavo.Tests.Server
{
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using Xunit;

    public sealed class WaitingReasonTests
    {
        [Theory]
        [InlineData(900, 5, LantavoWaitingReasons.None)]
        [InlineData(910, 5, LantavoWaitingReasons.NoMatchingMediaFound)]
        [InlineData(900, 7, LantavoWaitingReasons.WaitForOtherJob | LantavoWaitingReasons.MediaMissing)]
        public void AJobWaitsUnlessAFeederHoldsItsMediaWideEnoughInsideThePrintableMargin(double width, long mediaId, LantavoWaitingReasons expected)
        {
            var printer = new LantavoInstalledPrinter { IsAvailable = true };
            printer.Margins[LantavoMarginType.Printable] = new LantavoMargin { Left = 5, Right = 5 };
            var roll = new LantavoFeeder { Type = LantavoFeederType.Roll };
            roll.Installed.Installed = true;
            // The feeder reports its media id as the text "5", while the job area carries the
            // number 5 or 7.
            roll.LoadedMedia.MediaIdBidi.MediaId = "5";
            roll.LoadedMedia.MediaSize.X = 914;
            roll.LoadedMedia.RemainingPaper = new LantavoRemainingPaperBidi { Unit = LantavoFeederUnit.Millimeter, Value = 50000 };
            printer.PrinterStateInfo.Feeders.Add(roll);

            var jobArea = new LantavoJobArea();
            jobArea.UsedMediaIdentifier.MediaId = mediaId;
            jobArea.EffectiveScalingPlacement.OutputRotation = LantavoRotation.Deg0;
            var panel = new LantavoJobPanel { JobArea = jobArea, ScaledAbsoluteOutputRectangle = new LantavoMillimeterRectangle(0, 0, width, 1200) };
            var jobObject = new LantavoJobObject { JobPanel = panel };
            var hostPrinterSetting = new LantavoHostPrinterSetting { QueueingMode = LantavoJobQueueingMode.Conditional };

            LantavoWaitingReasons reasons = LantavoWaitingReasons.Paused
                .CheckIsReadyForPrinting(printer)
                .CheckIsPrintable(printer, jobObject, 2, hostPrinterSetting);

            Assert.Equal(expected, reasons);
        }
    }
}
