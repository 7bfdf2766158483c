namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// The message (through the messenger) that a job changed, so that the view models showing it update.
    /// </summary>
    public class LantavoUpdateViewModelJobMessageObject
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        /// <param name="jobId">The id of the job.</param>
        /// <param name="updateCategory">What changed.</param>
        /// <param name="updateRange">Which parts of the job the change concerns.</param>
        public LantavoUpdateViewModelJobMessageObject(long jobId, LantavoJobChangeCategory updateCategory, LantavoJobChangeRange updateRange = LantavoJobChangeRange.Current)
        {
            JobId = jobId;
            UpdateCategory = updateCategory;
            UpdateRange = updateRange;
        }

        /// <summary>
        /// The id of the job.
        /// </summary>
        public long JobId { get; }

        /// <summary>
        /// What changed.
        /// </summary>
        public LantavoJobChangeCategory UpdateCategory { get; }

        /// <summary>
        /// Which parts of the job the change concerns.
        /// </summary>
        public LantavoJobChangeRange UpdateRange { get; }
    }
}
