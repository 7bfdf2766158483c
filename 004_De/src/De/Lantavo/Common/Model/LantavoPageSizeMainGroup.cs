namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A main group of page size groups (for example ISO or JIS).
    /// </summary>
    [DataContract]
    public class LantavoPageSizeMainGroup : LantavoListEntry<LantavoPageSizeMainGroup>
    {
        /// <summary>
        /// Tells whether the other main group is the same main group.
        /// </summary>
        /// <param name="other">The other main group.</param>
        public bool ContentEquals(LantavoPageSizeMainGroup other)
        {
            return other != null && string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tells whether the other main group has the same values.
        /// </summary>
        /// <param name="other">The other main group.</param>
        /// <param name="ignoreId">Whether the ids may differ.</param>
        /// <param name="ignoreTagType">Whether the tag types may differ.</param>
        public bool ValueEquals(LantavoPageSizeMainGroup other, bool ignoreId, bool ignoreTagType)
        {
            return ContentEquals(other) && (ignoreId || Id == other.Id) && (ignoreTagType || TagType == other.TagType);
        }
    }
}
