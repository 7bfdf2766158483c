namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the passes of the print head overlap.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeOverlapping
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeOverlapping()
        {
        }

        /// <summary>
        /// The overlap for black in millimetres.
        /// </summary>
        [DataMember]
        public double Black { get; set; }

        /// <summary>
        /// The overlap for the colours in millimetres.
        /// </summary>
        [DataMember]
        public double Color { get; set; }

        /// <summary>
        /// Whether only black is printed at the border of a pass.
        /// </summary>
        [DataMember]
        public bool UseOnlyBlackAtLineBorder { get; set; }

        /// <summary>
        /// How the passes are blended.
        /// </summary>
        [DataMember]
        public LantavoOverlapMethod Method { get; set; }
    }
}
