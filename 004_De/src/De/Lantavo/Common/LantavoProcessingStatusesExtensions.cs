namespace De.Lantavo.Common
{
    /// <summary>
    /// Tests of processing statuses against a set of statuses.
    /// </summary>
    public static class LantavoProcessingStatusesExtensions
    {
        /// <summary>
        /// Whether the statuses hold at least one of the given ones.
        /// </summary>
        public static bool HasAny(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses other)
        {
            return (statuses & other) != LantavoProcessingStatuses.None;
        }

        /// <summary>
        /// Whether the statuses hold all of the given ones.
        /// </summary>
        public static bool HasAll(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses other)
        {
            return (statuses & other) == other;
        }

        /// <summary>
        /// Whether the statuses hold none of the given ones.
        /// </summary>
        public static bool HasNo(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses other)
        {
            return (statuses & other) == LantavoProcessingStatuses.None;
        }

        /// <summary>
        /// Whether the statuses hold nothing beyond the given ones (no status at all included).
        /// </summary>
        public static bool HasOnly(this LantavoProcessingStatuses statuses, LantavoProcessingStatuses other)
        {
            return (statuses & ~other) == LantavoProcessingStatuses.None;
        }
    }
}
