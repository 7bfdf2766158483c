namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// An accounting field as the clients are given it: its tag, how its items are chosen, and its items.
    /// </summary>
    [DataContract]
    public class LantavoAccountingFieldContainer
    {
        /// <summary>
        /// Creates an empty field (for serialization).
        /// </summary>
        public LantavoAccountingFieldContainer()
        {
        }

        /// <summary>
        /// Creates the field of a tag, without items.
        /// </summary>
        /// <param name="tag">The tag of the field.</param>
        public LantavoAccountingFieldContainer(LantavoAccountingTag tag)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            TagId = tag.Id;
            DisplayName = tag.DisplayName;
        }

        /// <summary>Gets or sets the id of the tag.</summary>
        [DataMember]
        public int TagId { get; set; }

        /// <summary>Gets or sets the name of the field.</summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>Gets or sets how the items are chosen.</summary>
        [DataMember]
        public LantavoAccountingFieldRestriction Restriction { get; set; }

        /// <summary>Gets or sets the items of the field, deleted ones included.</summary>
        [DataMember]
        public List<LantavoAccountingItem> Items { get; set; } = new List<LantavoAccountingItem>();

        /// <summary>Gets the items that are not deleted.</summary>
        public IEnumerable<LantavoAccountingItem> ActiveItems => Items.Where(x => !x.IsDeleted);

        /// <summary>
        /// Adds an item to the field.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItem(LantavoAccountingItem item)
        {
            Items.Add(item ?? throw new ArgumentNullException(nameof(item)));
        }
    }
}
