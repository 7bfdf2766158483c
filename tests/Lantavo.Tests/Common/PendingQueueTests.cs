namespace Lantavo.Tests.Common
{
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using Xunit;

    /// <summary>
    /// The pending queue as the job manager builds it: jobs ordered by priority, walked per printer.
    /// </summary>
    public class PendingQueueTests
    {
        [Fact]
        public void JobsQueueByPriorityAndEachPrinterWalksItsOwnJobs()
        {
            var queue = new LantavoCategorizedPrioritizedCollection<LantavoJobItemSubset, LantavoPendingJobPriority, long>(
                (i, x, p, printerId) => x.AllJobAreaSubsets().Any(a => a.TargetId == printerId), x => x.JobPriority, (p, q) => p.CompareTo(q));
            queue.Add(Job(1, 7, LantavoPendingJobPriority.Low));
            queue.Add(Job(2, 8, LantavoPendingJobPriority.High));
            queue.Add(Job(3, 7, LantavoPendingJobPriority.High));
            Assert.Equal(new long[] { 2, 3, 1 }, queue.Select(x => x.Id));

            queue.AddOrResetCategory(7);
            Assert.True(queue.TryGetNextForCategory(7, out var next));
            Assert.Equal(3, next.Id);

            // A job included with adjustNext comes next even though it ranks before the printer's position.
            queue.Include(Job(4, 7, LantavoPendingJobPriority.Immediate), true);
            Assert.True(queue.TryGetNextForCategory(7, out next));
            Assert.Equal(4, next.Id);
            Assert.True(queue.TryGetNextForCategory(7, out next));
            Assert.Equal(1, next.Id);
            Assert.False(queue.TryGetNextForCategory(7, out _));

            // Moving and removing keep what the printer has passed; a reset starts it again at the first job.
            queue.Move(new[] { queue.Single(x => x.Id == 1) }, -3, true);
            Assert.Equal(new long[] { 1, 4, 2, 3 }, queue.Select(x => x.Id));
            Assert.Equal(1, queue.RemoveAll(x => x.Id == 2));
            Assert.False(queue.TryGetNextForCategory(7, out _));
            queue.AddOrResetCategory(7);
            Assert.True(queue.TryGetNextForCategory(7, out next));
            Assert.Equal(1, next.Id);
        }

        private static LantavoJobItemSubset Job(long id, long printerId, LantavoPendingJobPriority priority)
        {
            var area = new LantavoJobArea { TargetId = printerId };
            var page = new LantavoJobPage();
            page.JobAreas.Add(area);
            var file = new LantavoJobFile();
            file.JobPages.Add(page);
            var jobItem = new LantavoJobItem { Id = id, JobPriority = priority };
            jobItem.JobFiles.Add(file);
            return new LantavoJobItemSubset(jobItem);
        }
    }
}
