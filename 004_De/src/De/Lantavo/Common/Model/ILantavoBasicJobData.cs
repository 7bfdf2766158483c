namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The basic data of a job that notifications and stamps fill their placeholders from.
    /// </summary>
    public interface ILantavoBasicJobData
    {
        /// <summary>
        /// The SID of the job's owner.
        /// </summary>
        string UserSid { get; }
    }
}
