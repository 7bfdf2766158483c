namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The print settings of a job area.
    /// </summary>
    [DataContract]
    public class LantavoPrintSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintSetting()
        {
        }

        /// <summary>
        /// How the job objects are nested.
        /// </summary>
        [DataMember]
        public LantavoNestMode NestingMode { get; set; }
    }
}
