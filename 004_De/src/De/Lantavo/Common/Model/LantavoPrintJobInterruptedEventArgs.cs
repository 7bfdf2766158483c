namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Tells a print service to interrupt the printing of a job.
    /// </summary>
    [DataContract]
    public class LantavoPrintJobInterruptedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates empty arguments.
        /// </summary>
        public LantavoPrintJobInterruptedEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for a job.
        /// </summary>
        /// <param name="jobItemId">The id of the job.</param>
        /// <param name="cancelType">How the printing is interrupted.</param>
        public LantavoPrintJobInterruptedEventArgs(long jobItemId, LantavoCancelType cancelType)
        {
            JobItemId = jobItemId;
            CancelType = cancelType;
        }

        /// <summary>
        /// The id of the job.
        /// </summary>
        [DataMember]
        public long JobItemId { get; set; }

        /// <summary>
        /// How the printing is interrupted.
        /// </summary>
        [DataMember]
        public LantavoCancelType CancelType { get; set; }
    }
}
