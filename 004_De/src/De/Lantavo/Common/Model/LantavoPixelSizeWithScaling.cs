namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The size in pixels that a tiled preview is made for.
    /// </summary>
    [DataContract]
    public class LantavoPixelSizeWithScaling
    {
        /// <summary>
        /// The size in pixels of the whole preview that the tiles belong to.
        /// </summary>
        [DataMember]
        public LantavoPixelSize TargetSize { get; set; }
    }
}
