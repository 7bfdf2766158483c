namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A job template: a job item that new jobs take their settings from, with the kind of template it is.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobTemplate
    {
        /// <summary>
        /// Creates an empty template.
        /// </summary>
        public LantavoJobTemplate()
        {
        }

        /// <summary>
        /// Creates a template around a job item.
        /// </summary>
        /// <param name="jobItem">The job item that holds the template's settings.</param>
        /// <param name="id">The id of the template.</param>
        /// <param name="templateType">The kind of template.</param>
        public LantavoJobTemplate(LantavoJobItem jobItem, Guid id, LantavoTemplateType templateType)
        {
            JobItem = jobItem;
            Id = id;
            TemplateType = templateType;
        }

        /// <summary>
        /// The id of the template.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// The kind of template.
        /// </summary>
        [DataMember]
        public LantavoTemplateType TemplateType { get; set; }

        /// <summary>
        /// The name the template is shown with.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The client a last-job or working template belongs to.
        /// </summary>
        [DataMember]
        public Guid ClientId { get; set; }

        /// <summary>
        /// The job item that holds the template's settings.
        /// </summary>
        [DataMember]
        public LantavoJobItem JobItem { get; set; }

        /// <summary>
        /// The job type of the template's job item.
        /// </summary>
        public LantavoJobTypes JobType
        {
            get { return JobItem?.JobType ?? LantavoJobTypes.None; }
        }
    }
}
