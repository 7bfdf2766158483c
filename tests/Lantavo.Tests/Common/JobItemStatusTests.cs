/*
 * Tests the status helpers of LantavoJobItem on job objects it reaches through file, page, area
 * and panel. Each test starts from a job whose objects carry given statuses, applies transition
 * methods, and then reads the combined statuses back as flags or asks whether the job can be put
 * on hold, resumed, deleted or removed. SetStatuses takes the new status and a predicate on the
 * current one.
 */
namespace Lantavo.Tests.Common
{
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using Xunit;

    /// <summary>
    /// The status rules of a job's objects that the job manager submits, pauses, resumes and removes jobs by.
    /// </summary>
    public class JobItemStatusTests
    {
        [Fact]
        public void ObjectsMoveThroughSubmissionPauseResumeAndFinish()
        {
            var jobItem = Job(LantavoProcessingStatuses.Waiting, LantavoProcessingStatuses.Printed);
            jobItem.SetStatusesOpenedFromWaiting();
            // Only the Waiting object became Opened; the Printed one kept its status, and
            // GetStatuses combines both as flags.
            Assert.Equal(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Printed, jobItem.GetStatuses());
            jobItem.SetStatusesWaitingFromOpened();
            // Back in Waiting, the job can be held but not resumed.
            Assert.True(jobItem.CanPutOnHold());
            Assert.False(jobItem.CanResume());

            jobItem.SetStatuses(LantavoProcessingStatuses.PauseRequested, x => x == LantavoProcessingStatuses.Nominal);
            Assert.False(jobItem.CanPutOnHold());
            // After the pause request the answers swap: no hold, but resume and delete are
            // allowed.
            Assert.True(jobItem.CanResume());
            Assert.True(jobItem.CanDelete());

            // An object on its way to the printer blocks deleting, not removing; a job whose objects are all final cannot be removed.
            jobItem.SetStatuses(LantavoProcessingStatuses.InSendingToPrinter, x => x == LantavoProcessingStatuses.PauseRequested);
            Assert.False(jobItem.CanDelete());
            Assert.True(jobItem.CanRemove());
            jobItem.SetStatuses(LantavoProcessingStatuses.PrintingFinished, x => x == LantavoProcessingStatuses.InSendingToPrinter);
            Assert.False(jobItem.CanRemove());
        }

        [Fact]
        public void ObjectsLeftOpenedAfterSubmissionAreStoredNotPrinted()
        {
            var jobItem = Job(LantavoProcessingStatuses.Opened, LantavoProcessingStatuses.Paused);
            // The Opened object turns into Stored while the Paused one stays as it is.
            jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();
            Assert.Equal(LantavoProcessingStatuses.Stored | LantavoProcessingStatuses.Paused, jobItem.GetStatuses());
            jobItem.SetStatusesOpenedFromForOpen();
            // Afterwards every object reads Opened, the one that was paused included.
            Assert.Equal(LantavoProcessingStatuses.Opened, jobItem.GetStatuses());
        }

        private static LantavoJobItem Job(params LantavoProcessingStatuses[] statuses)
        {
            // One panel holds an object per given status, so the job has exactly one file, page,
            // area and panel; no parent links are set.
            var panel = new LantavoJobPanel();
            foreach (var status in statuses)
            {
                panel.JobObjects.Add(new LantavoJobObject { Status = status });
            }

            var area = new LantavoJobArea();
            area.JobPanels.Add(panel);
            var page = new LantavoJobPage();
            page.JobAreas.Add(area);
            var file = new LantavoJobFile();
            file.JobPages.Add(page);
            var jobItem = new LantavoJobItem();
            jobItem.JobFiles.Add(file);
            return jobItem;
        }
    }
}
