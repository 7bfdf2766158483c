namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The files of a print object in the graphics engine's pool: the original and its dithered form.
    /// </summary>
    [DataContract]
    public class LantavoCoreDetail
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoCoreDetail()
        {
        }

        /// <summary>
        /// The input file as the engine reads it.
        /// </summary>
        [DataMember]
        public string LocalFileName { get; set; }

        /// <summary>
        /// The dithered file the printer output is made from.
        /// </summary>
        [DataMember]
        public string PgfFileName { get; set; }
    }
}
