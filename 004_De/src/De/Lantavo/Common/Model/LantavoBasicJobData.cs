namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The basic data of a job, read off its job item.
    /// </summary>
    public class LantavoBasicJobData : ILantavoBasicJobData
    {
        /// <summary>
        /// The SID of the job's owner.
        /// </summary>
        public string UserSid { get; private set; }

        /// <summary>
        /// Reads the basic data of a job item.
        /// </summary>
        /// <param name="jobItem">The job item; may be null.</param>
        /// <returns>The basic data; null for a null job item.</returns>
        public static LantavoBasicJobData Create(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                return null;
            }

            return new LantavoBasicJobData { UserSid = jobItem.AccountingSetting?.UserSid };
        }
    }
}
