namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The scaling and placement a job area ends up with.
    /// </summary>
    [DataContract]
    public class LantavoEffectiveScalingPlacement
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoEffectiveScalingPlacement()
        {
            OutputDelayForNextPage = -1;
            OutputRotation = LantavoRotation.Undefined;
            OutputFoldingProgramNumber = -1;
            ScalingFactor = 1;
        }

        /// <summary>
        /// The rotation the output is printed with.
        /// </summary>
        [DataMember]
        public LantavoRotation OutputRotation { get; set; }

        /// <summary>
        /// The folder program the output is folded with; -1 for none.
        /// </summary>
        [DataMember]
        public int OutputFoldingProgramNumber { get; set; }

        /// <summary>
        /// The factor the output is scaled by.
        /// </summary>
        [DataMember]
        public double ScalingFactor { get; set; }

        /// <summary>
        /// The delay before the next page the folder program asks for, in seconds; -1 for none.
        /// </summary>
        [DataMember]
        public int OutputDelayForNextPage { get; set; }
    }
}
