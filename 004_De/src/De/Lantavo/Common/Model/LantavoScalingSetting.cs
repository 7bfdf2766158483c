namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a job is scaled.
    /// </summary>
    [DataContract]
    public class LantavoScalingSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoScalingSetting()
        {
            Factor = 1;
        }

        /// <summary>
        /// Whether it is scaled by a factor, to a page size or not at all.
        /// </summary>
        [DataMember]
        public LantavoScaleBy ScaleBy { get; set; }

        /// <summary>
        /// The factor, for ScaleBy DirectScaling.
        /// </summary>
        [DataMember]
        public double Factor { get; set; }

        /// <summary>
        /// The page size, for ScaleBy PageSize.
        /// </summary>
        [DataMember]
        public int PageSizeId { get; set; }

        /// <summary>
        /// Sets the scaling back to the original size (factor 1) for the given page size.
        /// </summary>
        /// <param name="pageSizeId">The id of the page size the scaling refers to.</param>
        public void Initialize(int pageSizeId)
        {
            ScaleBy = LantavoScaleBy.OriginalSize;
            Factor = 1;
            PageSizeId = pageSizeId;
        }
    }
}
