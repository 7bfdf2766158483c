namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One entry of a grey correction table.
    /// </summary>
    [DataContract]
    public class LantavoGreyCorrection
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoGreyCorrection()
        {
            Value = new LantavoColorQuad();
        }

        /// <summary>
        /// The RGB value of the entry.
        /// </summary>
        [DataMember]
        public LantavoColorQuad Value { get; set; }
    }
}
