namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The scaling and the placement of a job.
    /// </summary>
    [DataContract]
    public class LantavoScalingPlacementSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoScalingPlacementSetting()
        {
            ScalingSetting = new LantavoScalingSetting();
            PlacementSetting = new LantavoPlacementSetting();
        }

        /// <summary>
        /// How the job is scaled.
        /// </summary>
        [DataMember]
        public LantavoScalingSetting ScalingSetting { get; set; }

        /// <summary>
        /// Where the job is placed.
        /// </summary>
        [DataMember]
        public LantavoPlacementSetting PlacementSetting { get; set; }
    }
}
