namespace De.Lantavo.Common
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Helpers of the job types.
    /// </summary>
    public static class LantavoJobTypesExtensions
    {
        /// <summary>
        /// Tells whether the job types share at least one flag with the given ones.
        /// </summary>
        /// <param name="current">The job types.</param>
        /// <param name="other">The flags to look for.</param>
        public static bool HasAny(this LantavoJobTypes current, LantavoJobTypes other)
        {
            return (current & other) != LantavoJobTypes.None;
        }
    }
}
