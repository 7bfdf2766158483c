namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A page size group together with its main group, as the clients see it.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeGroupHelper : LantavoPageSizeGroup
    {
        /// <summary>Initializes an empty group.</summary>
        public LantavoPageSizeGroupHelper()
        {
        }

        /// <summary>Initializes a copy of the group with its main group.</summary>
        /// <param name="pageSizeGroup">The group.</param>
        /// <param name="pageSizeMainGroup">Its main group.</param>
        public LantavoPageSizeGroupHelper(LantavoPageSizeGroup pageSizeGroup, LantavoPageSizeMainGroup pageSizeMainGroup)
        {
            CopyContentFrom(pageSizeGroup, false);
            PageSizeMainGroup = pageSizeMainGroup;
        }

        /// <summary>Gets or sets the main group.</summary>
        [DataMember]
        public LantavoPageSizeMainGroup PageSizeMainGroup { get; set; }
    }
}
