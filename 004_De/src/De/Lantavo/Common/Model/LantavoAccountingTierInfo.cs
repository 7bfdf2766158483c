namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The area printed in one accounting tier over a period, usually one month.
    /// Infos compare by the first of the month of their start and then by the id of their tier.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTierInfo : IComparable<LantavoAccountingTierInfo>
    {
        /// <summary>
        /// Creates an info without tier and area.
        /// </summary>
        public LantavoAccountingTierInfo()
        {
        }

        /// <summary>
        /// Creates the info of a tier.
        /// </summary>
        /// <param name="tierEntry">The tier.</param>
        /// <param name="area">The printed area in square metres.</param>
        /// <param name="startDate">The start of the period.</param>
        /// <param name="endDate">The end of the period.</param>
        public LantavoAccountingTierInfo(LantavoAccountingTierEntry tierEntry, double area, DateTime startDate, DateTime endDate)
        {
            TierEntry = tierEntry;
            Area = area;
            StartDate = startDate;
            EndDate = endDate;
        }

        /// <summary>Gets or sets the tier.</summary>
        [DataMember]
        public LantavoAccountingTierEntry TierEntry { get; set; }

        /// <summary>Gets or sets the printed area in square metres.</summary>
        [DataMember]
        public double Area { get; set; }

        /// <summary>Gets or sets the start of the period.</summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>Gets or sets the end of the period.</summary>
        [DataMember]
        public DateTime EndDate { get; set; }

        /// <summary>Gets the printed area in square millimetres.</summary>
        public double AreaInSquareMillimeter => Area * 1000d * 1000d;

        /// <summary>
        /// Adds the area of a job. A job counts in the month it finished in, so the period reaches
        /// back to the job's start only within that month.
        /// </summary>
        /// <param name="area">The area of the job in square metres.</param>
        /// <param name="startedAt">When the job started.</param>
        /// <param name="finishedAt">When the job finished.</param>
        public void MergeWith(double area, DateTime startedAt, DateTime finishedAt)
        {
            Area += area;
            DateTime firstOfMonth = new DateTime(finishedAt.Year, finishedAt.Month, 1);
            StartDate = Min(StartDate, startedAt < firstOfMonth ? firstOfMonth : startedAt);
            EndDate = Max(EndDate, finishedAt);
        }

        /// <summary>
        /// Adds the area of another info and widens the period to cover both.
        /// </summary>
        /// <param name="other">The other info.</param>
        public void MergeWith(LantavoAccountingTierInfo other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Area += other.Area;
            StartDate = Min(StartDate, other.StartDate);
            EndDate = Max(EndDate, other.EndDate);
        }

        /// <inheritdoc />
        public int CompareTo(LantavoAccountingTierInfo other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = FirstOfMonth(StartDate).CompareTo(FirstOfMonth(other.StartDate));
            return result != 0 ? result : (TierEntry?.Id ?? 0).CompareTo(other.TierEntry?.Id ?? 0);
        }

        /// <summary>
        /// Sums the infos of each tier into one info over the whole period of that tier, in the order
        /// in which the tiers first appear.
        /// </summary>
        /// <param name="tierInfos">The infos, for example one for each tier and month.</param>
        /// <returns>One info for each tier.</returns>
        public static IEnumerable<LantavoAccountingTierInfo> AccumulateTierInfo(IEnumerable<LantavoAccountingTierInfo> tierInfos)
        {
            if (tierInfos == null)
            {
                throw new ArgumentNullException(nameof(tierInfos));
            }

            var result = new List<LantavoAccountingTierInfo>();
            foreach (IGrouping<int, LantavoAccountingTierInfo> tier in tierInfos.GroupBy(x => x.TierEntry.Id))
            {
                LantavoAccountingTierInfo first = tier.First();
                var sum = new LantavoAccountingTierInfo(first.TierEntry, 0, first.StartDate, first.EndDate);
                foreach (LantavoAccountingTierInfo info in tier)
                {
                    sum.MergeWith(info);
                }

                result.Add(sum);
            }

            return result;
        }

        /// <summary>
        /// The months that have infos, the earliest first.
        /// </summary>
        /// <param name="tierInfos">The infos; null when they could not be read, which gives no month.</param>
        /// <returns>The first day of each month.</returns>
        public static IEnumerable<DateTime> MonthsWithData(IEnumerable<LantavoAccountingTierInfo> tierInfos)
        {
            if (tierInfos == null)
            {
                return Enumerable.Empty<DateTime>();
            }

            return tierInfos.Where(x => x.StartDate > DateTime.MinValue)
                .Select(x => FirstOfMonth(x.StartDate))
                .Distinct()
                .OrderBy(x => x)
                .ToList();
        }

        private static DateTime FirstOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        private static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        private static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }
    }
}
