namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A tag of the accounting (a cost centre, a project, …): the field its accounting items are chosen from.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTag
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name shown.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }
    }
}
