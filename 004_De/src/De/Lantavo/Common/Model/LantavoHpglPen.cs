namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A pen of an HP-GL plot: its number, width and colour.
    /// </summary>
    [DataContract]
    public class LantavoHpglPen
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoHpglPen()
        {
            Color = new LantavoRgbColorValue();
        }

        /// <summary>
        /// The number of the pen in the plot file.
        /// </summary>
        [DataMember]
        public int PenNumber { get; set; }

        /// <summary>
        /// The width of the pen in millimetres.
        /// </summary>
        [DataMember]
        public double Width { get; set; }

        /// <summary>
        /// The colour of the pen.
        /// </summary>
        [DataMember]
        public LantavoRgbColorValue Color { get; set; }
    }
}
