namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Where a job is placed on the media.
    /// </summary>
    [DataContract]
    public class LantavoPlacementSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPlacementSetting()
        {
            Border = new LantavoMillimeterBorder();
        }

        /// <summary>
        /// How the position is found.
        /// </summary>
        [DataMember]
        public LantavoPlacementMode PlacementMode { get; set; }

        /// <summary>
        /// The anchor on the roll, for PlacementMode ExPosition.
        /// </summary>
        [DataMember]
        public LantavoAnchorRoll AnchorRoll { get; set; }

        /// <summary>
        /// Whether the job is cropped at the printer's margins.
        /// </summary>
        [DataMember]
        public bool DoCropOnPrinterMargins { get; set; }

        /// <summary>
        /// The border kept around the job.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorder Border { get; set; }

        /// <summary>
        /// Sets the placement back to its defaults: positioned as in the file, anchored left, no white border,
        /// not cropped on the printer margins.
        /// </summary>
        /// <param name="pageSizeId">The id of the page size the placement goes with (the placement keeps none).</param>
        public void Initialize(int pageSizeId)
        {
            PlacementMode = LantavoPlacementMode.ExPosition;
            AnchorRoll = LantavoAnchorRoll.Left;
            DoCropOnPrinterMargins = false;
            Border = new LantavoMillimeterBorder();
        }
    }
}
