namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A page of a PDF file.
    /// </summary>
    [DataContract]
    public class LantavoPdfPageDetail : LantavoPageDetail
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPdfPageDetail()
        {
        }
    }
}
