namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A page size together with its group and main group, as the clients see it.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeHelper : LantavoPageSize
    {
        /// <summary>Initializes an empty page size.</summary>
        public LantavoPageSizeHelper()
        {
        }

        /// <summary>Initializes a copy of the page size with its group and main group.</summary>
        /// <param name="pageSize">The page size.</param>
        /// <param name="pageSizeGroup">Its group.</param>
        /// <param name="pageSizeMainGroup">The main group of the group.</param>
        public LantavoPageSizeHelper(LantavoPageSize pageSize, LantavoPageSizeGroup pageSizeGroup, LantavoPageSizeMainGroup pageSizeMainGroup)
        {
            CopyContentFrom(pageSize, false);
            PageSizeGroupHelper = new LantavoPageSizeGroupHelper(pageSizeGroup, pageSizeMainGroup);
        }

        /// <summary>Gets or sets the group with its main group.</summary>
        [DataMember]
        public LantavoPageSizeGroupHelper PageSizeGroupHelper { get; set; }
    }
}
