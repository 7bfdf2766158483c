namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The template (the printer model's description) an installed printer is made from.
    /// </summary>
    [DataContract]
    public class LantavoPrinterTemplate
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterTemplate()
        {
        }

        /// <summary>
        /// The id of the template.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// The folder of the template's resources, which the printer's setup refers to as %RESOURCEPATH%.
        /// </summary>
        [DataMember]
        public string ResourcePath { get; set; }

        /// <summary>
        /// The id of the group of media the template supports.
        /// </summary>
        [DataMember]
        public long MediaGroupId { get; set; }

        /// <summary>
        /// The folder the printer definition was read from.
        /// </summary>
        [DataMember]
        public string BasePath { get; set; }

        /// <summary>
        /// The folder of the bidirectional communication files; empty when not used.
        /// </summary>
        [DataMember]
        public string BidiPath { get; set; }

        /// <summary>
        /// The folder of the printer's media files.
        /// </summary>
        [DataMember]
        public string MediaPath { get; set; }

        /// <summary>
        /// The folder of the media templates; empty when not used.
        /// </summary>
        [DataMember]
        public string MediaTemplatesPath { get; set; }
    }
}
