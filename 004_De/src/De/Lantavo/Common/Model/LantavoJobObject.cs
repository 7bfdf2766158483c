namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// One printable object of a job: one copy of one panel of a job area.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobObject
    {
        private static readonly string[] StoredMemberNames = { nameof(CostTrackingData) };

        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobObject()
        {
            CostTrackingData = new LantavoCostTrackingData();
            UsedFeederMediaSizeId = -1;
        }

        /// <summary>
        /// The id of the job object.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The panel the object prints.
        /// </summary>
        [DataMember]
        public LantavoJobPanel JobPanel { get; set; }

        /// <summary>
        /// The processing status of the object's print.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses Status { get; set; }

        /// <summary>
        /// Why the object waits instead of being printed.
        /// </summary>
        [DataMember]
        public LantavoWaitingReasons WaitingReason { get; set; }

        /// <summary>
        /// What printing the object cost.
        /// </summary>
        [DataMember]
        public LantavoCostTrackingData CostTrackingData { get; set; }

        /// <summary>
        /// The media size of the feeder the object was printed from; -1 for none.
        /// </summary>
        [DataMember]
        public long UsedFeederMediaSizeId { get; set; }

        /// <summary>
        /// The number of the set (collated copy) the object belongs to, from 0.
        /// </summary>
        [DataMember]
        public int SetNumber { get; set; }

        /// <summary>
        /// The number of the copy within its set, from 0.
        /// </summary>
        [DataMember]
        public int CopyNumber { get; set; }

        /// <summary>
        /// The position of the object in the print order.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// When printing the object finished; null until then.
        /// </summary>
        [DataMember]
        public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// The id of the print task the object was printed with.
        /// </summary>
        [DataMember]
        public long PrintTaskId { get; set; }

        /// <summary>
        /// The id of the printer the object was sent to.
        /// </summary>
        [DataMember]
        public long AttachedTargetId { get; set; }

        /// <summary>
        /// The colorant a monochrome print used.
        /// </summary>
        [DataMember]
        public LantavoColorantColor UsedMonochromeColorant { get; set; }

        /// <summary>
        /// The rotation the object was printed with.
        /// </summary>
        [DataMember]
        public LantavoRotation EffectiveRotation { get; set; }

        /// <summary>
        /// The cost tracking data as the job database keeps it (<see cref="LantavoStoredMembers"/>); not sent.
        /// </summary>
        public string StoredMembers
        {
            get { return LantavoStoredMembers.Write(this, StoredMemberNames); }
            set { LantavoStoredMembers.Read(this, value, StoredMemberNames); }
        }
    }
}
