namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A page of a raster image file.
    /// </summary>
    [DataContract]
    public class LantavoRasterPageDetail : LantavoPageDetail
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoRasterPageDetail()
        {
            Resolution = new LantavoResolution();
            SizePixel = new LantavoPixelSize();
        }

        /// <summary>
        /// The resolution stored in the file; 0 when it has none.
        /// </summary>
        [DataMember]
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// Whether the resolution was not stored in the file but guessed.
        /// </summary>
        [DataMember]
        public bool ResolutionIsGuessed { get; set; }

        /// <summary>
        /// The bits per sample (channel).
        /// </summary>
        [DataMember]
        public int BitsPerSample { get; set; }

        /// <summary>
        /// The size in pixels.
        /// </summary>
        [DataMember]
        public LantavoPixelSize SizePixel { get; set; }

        /// <summary>
        /// Takes over what a later detection found out about the same page, with its raster data.
        /// </summary>
        /// <param name="pageDetail">The page as the later detection gave it.</param>
        public override void Merge(LantavoPageDetail pageDetail)
        {
            base.Merge(pageDetail);
            if (pageDetail is LantavoRasterPageDetail raster)
            {
                Resolution = raster.Resolution;
                ResolutionIsGuessed = raster.ResolutionIsGuessed;
                BitsPerSample = raster.BitsPerSample;
                SizePixel = raster.SizePixel;
            }
        }
    }
}
