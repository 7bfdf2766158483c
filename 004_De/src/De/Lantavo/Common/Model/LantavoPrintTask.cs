namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The print objects printed together in one engine call.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPrintTask
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintTask()
        {
            PrintObjects = new List<LantavoPrintObject>();
        }

        /// <summary>
        /// The id of the task.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The print objects.
        /// </summary>
        [DataMember]
        public List<LantavoPrintObject> PrintObjects { get; set; }

        /// <summary>
        /// Whether monochrome objects may be printed in the printer's fast monochrome mode.
        /// </summary>
        [DataMember]
        public bool OverrideMonochromePrinting { get; set; }

        /// <summary>
        /// The height of the task's output in millimetres.
        /// </summary>
        [DataMember]
        public double Height { get; set; }
    }
}
