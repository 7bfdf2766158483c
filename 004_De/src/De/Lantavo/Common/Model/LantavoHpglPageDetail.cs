namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A page of an HP-GL/RTL plot file.
    /// </summary>
    [DataContract]
    public class LantavoHpglPageDetail : LantavoPageDetail
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoHpglPageDetail()
        {
        }
    }
}
