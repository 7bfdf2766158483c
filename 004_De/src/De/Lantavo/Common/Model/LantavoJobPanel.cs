namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// One panel of a job area: the part printed on one width of media.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanel
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobPanel()
        {
            Rectangle = new LantavoMillimeterRectangle();
            Copies = 1;
            JobObjects = new List<LantavoJobObject>();
        }

        /// <summary>
        /// The id of the panel.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The number shown for the panel.
        /// </summary>
        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The name shown for the panel.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The job area the panel belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobArea JobArea { get; set; }

        /// <summary>
        /// The panel's rectangle within its job area.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle Rectangle { get; set; }

        /// <summary>
        /// The scaled output rectangle of the panel on the media; null until it is laid out.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle ScaledAbsoluteOutputRectangle { get; set; }

        /// <summary>
        /// The number of copies.
        /// </summary>
        [DataMember]
        public int Copies { get; set; }

        /// <summary>
        /// The objects printing the panel, one per copy.
        /// </summary>
        [DataMember]
        public List<LantavoJobObject> JobObjects { get; set; }
    }
}
