namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A value of a print mode that is set for each colorant.
    /// </summary>
    [DataContract]
    public class LantavoCmykValue
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoCmykValue()
        {
        }

        /// <summary>
        /// The value for cyan.
        /// </summary>
        [DataMember]
        public double Cyan { get; set; }

        /// <summary>
        /// The value for magenta.
        /// </summary>
        [DataMember]
        public double Magenta { get; set; }

        /// <summary>
        /// The value for yellow.
        /// </summary>
        [DataMember]
        public double Yellow { get; set; }

        /// <summary>
        /// The value for black.
        /// </summary>
        [DataMember]
        public double Black { get; set; }
    }
}
