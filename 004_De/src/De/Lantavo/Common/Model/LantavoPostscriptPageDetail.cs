namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A page of a PostScript file.
    /// </summary>
    [DataContract]
    public class LantavoPostscriptPageDetail : LantavoPageDetail
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPostscriptPageDetail()
        {
        }
    }
}
