namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The template a client asks for when it creates a new job item.
    /// </summary>
    [DataContract]
    public class LantavoTemplateRequestOption
    {
        /// <summary>
        /// Which template is asked for.
        /// </summary>
        [DataMember]
        public LantavoTemplateType RequestedTemplateType { get; set; }

        /// <summary>
        /// The job type whose standard template is taken.
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// The id of the template asked for.
        /// </summary>
        [DataMember]
        public Guid TemplateId { get; set; }

        /// <summary>
        /// Whether a working template is made of the template.
        /// </summary>
        [DataMember]
        public bool CreateWorkingTemplate { get; set; }
    }
}
