namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The format of the image rows that follow.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyGraphicsDataInit : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="dataFormat">The format of the rows.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyGraphicsDataInit(LantavoGraphicsDataFormat dataFormat, Guid requestId) {
            this.Info = requestId;
            this.DataFormat = dataFormat;
        }

        /// <summary>
        /// The format of the rows.
        /// </summary>
        public LantavoGraphicsDataFormat DataFormat { get; private set; }
    }
}
