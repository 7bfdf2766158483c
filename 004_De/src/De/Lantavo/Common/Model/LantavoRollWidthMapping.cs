namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How output printed on one roll width is folded.
    /// </summary>
    [DataContract]
    public class LantavoRollWidthMapping
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoRollWidthMapping()
        {
            ShortEdgeRange = new LantavoMillimeterRange();
            LongEdgeRange = new LantavoMillimeterRange();
        }

        /// <summary>
        /// The roll width in millimetres.
        /// </summary>
        [DataMember]
        public double RollWidth { get; set; }

        /// <summary>
        /// The media size of the roll.
        /// </summary>
        [DataMember]
        public long MediaSizeId { get; set; }

        /// <summary>
        /// The folder program.
        /// </summary>
        [DataMember]
        public int FoldingProgramNumber { get; set; }

        /// <summary>
        /// Where the output is aligned on the roll.
        /// </summary>
        [DataMember]
        public LantavoAnchorRoll Alignment { get; set; }

        /// <summary>
        /// The delay before the next page, in seconds.
        /// </summary>
        [DataMember]
        public int DelayForNextPage { get; set; }

        /// <summary>
        /// The rotation of portrait output that fits no range.
        /// </summary>
        [DataMember]
        public LantavoRotation FallbackRotationPortrait { get; set; }

        /// <summary>
        /// The rotation of landscape output that fits no range.
        /// </summary>
        [DataMember]
        public LantavoRotation FallbackRotationLandscape { get; set; }

        /// <summary>
        /// The corner the legend is folded to.
        /// </summary>
        [DataMember]
        public LantavoCorner LegendLocation { get; set; }

        /// <summary>
        /// The lengths the output is snapped to; empty for none.
        /// </summary>
        [DataMember]
        public string SnapToLength { get; set; }

        /// <summary>
        /// The short edges the mapping takes.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRange ShortEdgeRange { get; set; }

        /// <summary>
        /// The long edges the mapping takes.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRange LongEdgeRange { get; set; }
    }
}
