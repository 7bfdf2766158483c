namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The technical label of a job area: which fields are printed and where.
    /// </summary>
    [DataContract]
    public class LantavoTechnicalLabelSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoTechnicalLabelSetting()
        {
        }

        /// <summary>
        /// The fields printed; None for no label.
        /// </summary>
        [DataMember]
        public LantavoTechnicalLabelFields LabelFields { get; set; }

        /// <summary>
        /// Where the label is printed.
        /// </summary>
        [DataMember]
        public LantavoLabelPosition Position { get; set; }
    }
}
