namespace De.Lantavo.Server.Logic
{
    using System;

    /// <summary>
    /// What a status and counter report of the device tells of; several kinds can be reported at once.
    /// </summary>
    [Flags]
    public enum DeviceMessageKinds
    {
        /// <summary>
        /// The device reports an error.
        /// </summary>
        Error = 1,

        /// <summary>
        /// The folder reports an error.
        /// </summary>
        FolderError = 2,

        /// <summary>
        /// The device calls for its operator.
        /// </summary>
        Operator = 4,

        /// <summary>
        /// The device calls for toner.
        /// </summary>
        Toner = 8,

        /// <summary>
        /// The paper is jammed.
        /// </summary>
        Jam = 16,

        /// <summary>
        /// A door is open.
        /// </summary>
        Door = 32,

        /// <summary>
        /// The device warns of its supplies.
        /// </summary>
        SuppliesWarning = 64,

        /// <summary>
        /// The print or scan counters went on.
        /// </summary>
        Counter = 128,

        /// <summary>
        /// A roll was replaced.
        /// </summary>
        Media = 256,
    }
}
