namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The cost data of a printed print object.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyCostTrackingData : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="costTrackingData">The cost data.</param>
        /// <param name="printObjectId">The id of the print object.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyCostTrackingData(LantavoCostTrackingData costTrackingData, long printObjectId, Guid requestId) {
            this.Info = requestId;
            this.CostTrackingData = costTrackingData;
            this.PrintObjectId = printObjectId;
        }

        /// <summary>
        /// The cost data.
        /// </summary>
        public LantavoCostTrackingData CostTrackingData { get; private set; }

        /// <summary>
        /// The id of the print object.
        /// </summary>
        public long PrintObjectId { get; private set; }
    }
}
