namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The kind of a media feeder of a printer.
    /// </summary>
    public enum LantavoFeederType
    {
        /// <summary>
        /// Not known.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// A roll.
        /// </summary>
        Roll = 1,

        /// <summary>
        /// A cut sheet tray.
        /// </summary>
        Tray = 2,

        /// <summary>
        /// Manual feed.
        /// </summary>
        Manual = 3,

        /// <summary>
        /// An envelope feeder.
        /// </summary>
        Envelope = 4,

        /// <summary>
        /// A sheet feeder.
        /// </summary>
        Sheetfeeder = 5,

        /// <summary>
        /// An automatic sheet feeder.
        /// </summary>
        SheetAutomatic = 6,

        /// <summary>
        /// A slot.
        /// </summary>
        Slot = 7,

        /// <summary>
        /// An external feeder.
        /// </summary>
        External = 8,

        /// <summary>
        /// A feeder in the finisher.
        /// </summary>
        InFinisher = 9,

        /// <summary>
        /// A collating feeder.
        /// </summary>
        Collate = 10,
    }
}
