namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The print tasks of one job that are sent to a printer together.
    /// </summary>
    [DataContract]
    public class LantavoPrintSet
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintSet()
        {
            PrintTasks = new List<LantavoPrintTask>();
        }

        /// <summary>
        /// The id of the job the set belongs to.
        /// </summary>
        [DataMember]
        public long JobId { get; set; }

        /// <summary>
        /// The id of the printer the set is printed on.
        /// </summary>
        [DataMember]
        public long PrinterId { get; set; }

        /// <summary>
        /// The print tasks, in the order they are printed.
        /// </summary>
        [DataMember]
        public List<LantavoPrintTask> PrintTasks { get; set; }

        /// <summary>
        /// The pause the printer makes between two sets of the job.
        /// </summary>
        [DataMember]
        public TimeSpan DelayBetweenSets { get; set; }
    }
}
