namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A document property of an output file (title, author, password, permission), with whether the user confirms it when a scan is submitted.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    [DataContract]
    public class LantavoFileFormatOutputProperty<T>
    {
        /// <summary>
        /// Creates the property with the default value, not confirmed on submission.
        /// </summary>
        public LantavoFileFormatOutputProperty()
        {
        }

        /// <summary>
        /// The value written into the file.
        /// </summary>
        [DataMember]
        public T Value { get; set; }

        /// <summary>
        /// Whether the user is asked for the value when a scan is submitted.
        /// </summary>
        [DataMember]
        public bool ConfirmOnSubmission { get; set; }
    }
}
