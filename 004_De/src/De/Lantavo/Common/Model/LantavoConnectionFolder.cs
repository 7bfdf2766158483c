namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer whose output is written as files into a folder (a hot folder or a spool directory).
    /// </summary>
    [DataContract]
    public class LantavoConnectionFolder : LantavoConnectionBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoConnectionFolder()
        {
        }

        /// <summary>
        /// The folder the output files are written to.
        /// </summary>
        [DataMember]
        public string FolderName { get; set; }
    }
}
