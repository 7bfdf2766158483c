/*
 * Wraps a job item subset as a sized list entry whose size is the total of its job file sizes and
 * whose last use is the subset's last submission time.
 */
namespace De.Lantavo.Server {
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using System;
    using System.Linq;

    public class LantavoHistoryQueueItem: ILantavoSizedListEntry {
      #region Construction

      public LantavoHistoryQueueItem(LantavoJobItemSubset jobItemSubset) {
        JobItemSubset = jobItemSubset ?? throw new ArgumentNullException(nameof(jobItemSubset));

        Size = GetSizeSum(jobItemSubset);
        LastUse = jobItemSubset.LastSubmittedAt;
      }

      #endregion Construction

      #region Methods

      /// <summary>
      /// Sums FileSizeInBytes over the subset's files, so files of 100 and 250 bytes give 350.
      /// </summary>
      private static long GetSizeSum(LantavoJobItemSubset jobItemSubset) {
        return jobItemSubset.JobFileSubsets.Sum(x => x.FileSizeInBytes);
      }

      #endregion Methods

      #region Properties ILantavoSizedListEntry Members

      public LantavoJobItemSubset JobItemSubset { get; private set; }
      public long Size { get; private set; }
      public DateTime LastUse { get; private set; }

      #endregion Properties ILantavoSizedListEntry Members
    }
}
