namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A part of a job page that is printed or written with its own settings.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobArea
    {
        /// <summary>
        /// Creates an area covering nothing.
        /// </summary>
        public LantavoJobArea()
        {
            AbsoluteRectangle = new LantavoMillimeterRectangle();
        }

        /// <summary>
        /// The page the area belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobPage JobPage { get; set; }

        /// <summary>
        /// The area on its page in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle AbsoluteRectangle { get; set; }

        /// <summary>
        /// The print quality of the area.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }
    }
}
