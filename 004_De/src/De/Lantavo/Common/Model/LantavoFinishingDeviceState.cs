namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of a finishing device.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDeviceState
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFinishingDeviceState()
        {
        }

        /// <summary>
        /// Its errors.
        /// </summary>
        [DataMember]
        public LantavoFinishingDeviceErrors Errors { get; set; }
    }
}
