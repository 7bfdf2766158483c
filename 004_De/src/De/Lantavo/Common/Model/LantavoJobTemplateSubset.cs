namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What a client lists of a job template: its id, name, kind and job type.
    /// </summary>
    [DataContract]
    public class LantavoJobTemplateSubset
    {
        /// <summary>
        /// Creates an empty subset.
        /// </summary>
        public LantavoJobTemplateSubset()
        {
        }

        /// <summary>
        /// Creates the subset of a template.
        /// </summary>
        /// <param name="template">The template.</param>
        public LantavoJobTemplateSubset(LantavoJobTemplate template)
        {
            Id = template.Id;
            DisplayName = template.DisplayName;
            TemplateType = template.TemplateType;
            JobType = template.JobType;
        }

        /// <summary>
        /// The id of the template.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// The name the template is shown with.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The kind of template.
        /// </summary>
        [DataMember]
        public LantavoTemplateType TemplateType { get; set; }

        /// <summary>
        /// The job type of the template's job item.
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobType { get; set; }
    }
}
