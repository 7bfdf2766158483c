namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of one step (despeckle or hole filling) of the black and white filter.
    /// </summary>
    [DataContract]
    public class LantavoDespeckleSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoDespeckleSetting()
        {
        }

        /// <summary>
        /// Whether the step is on.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// Whether the eight neighbours of a pixel count; otherwise four.
        /// </summary>
        [DataMember]
        public bool AllPixelNeighbors { get; set; }

        /// <summary>
        /// The largest speckle or hole that is removed, in pixels.
        /// </summary>
        [DataMember]
        public double FilterSize { get; set; }

        /// <summary>
        /// The size of the area around it, relative to the speckle.
        /// </summary>
        [DataMember]
        public double RelativeAreaSize { get; set; }
    }
}
