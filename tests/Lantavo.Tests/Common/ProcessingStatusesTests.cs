namespace Lantavo.Tests.Common
{
    using De.Lantavo.Common;
    using Xunit;
    using S = De.Lantavo.Common.LantavoProcessingStatuses;

    /// <summary>
    /// The raw masks the job managers use stand for the statuses their code means.
    /// </summary>
    public sealed class ProcessingStatusesTests
    {
        [Fact]
        public void TheRawMasksAreTheActiveAndTheWorkingStatuses()
        {
            // A printer's blocking jobs (1008) are exactly those that need a cancel; a stopping target's
            // working jobs (11248) add the pause requests and the stopped ones, and no final status.
            Assert.Equal((S)1008, S.ReadyForPrint | S.AllWaitingReasons | S.Interrupted | S.PrintingStarted);
            Assert.Equal((S)11248, (S)1008 | S.PauseRequested | S.Stopped);
            Assert.Equal(S.None, (S)11248 & (S.SetToRepeatPrintFromApplicationMask | S.Error | S.Opened | S.Stored | S.Paused));

            // The finish time goes only to failed, sent and canceled sets.
            foreach (S status in new[] { S.StatusWaitingToBeTransferred, S.InSendingToPrinter, S.StatusInterrupted })
            {
                Assert.Equal(S.None, status & (S.StatusFailed | S.StatusSentSuccessfully | S.StatusCanceled));
            }

            // A removed job whose objects all ended goes to the history by either test.
            Assert.Equal(S.SetToRepeatPrintFromApplicationMask, S.SelfDeleted | S.UserDeleted | S.IsPrinted);
            Assert.True(S.FinishedSpooling.HasFlag(S.JobLocationOutput));
        }
    }
}
