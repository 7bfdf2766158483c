namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An item of an accounting tag that jobs are accounted to; like a user it may be protected by a password.
    /// </summary>
    [DataContract]
    public class LantavoAccountingItem : LantavoPasswordAccountingBase
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }


        /// <summary>
        /// Gets or sets whether the item is deleted.
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the id of the tag the item belongs to.
        /// </summary>
        [DataMember]
        public int AccountingTagId { get; set; }

        /// <summary>
        /// Gets or sets the tag the item belongs to.
        /// </summary>
        [DataMember]
        public LantavoAccountingTag AccountingTag { get; set; }

        /// <summary>
        /// Takes over the content of another item (not its id, its tag nor its secrets, which the user accounting handles).
        /// </summary>
        /// <param name="other">The item to copy from.</param>
        /// <param name="deepCopy">Whether referenced content is taken over too; an item has none beyond its tag.</param>
        public void CopyContentFrom(LantavoAccountingItem other, bool deepCopy)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DisplayName = other.DisplayName;
            IsDeleted = other.IsDeleted;
        }
    }
}
