namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A group of page sizes (for example ISO A) in a main group.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoPageSizeGroupHelper))]
    public class LantavoPageSizeGroup : LantavoListEntry<LantavoPageSizeGroup>
    {
        private int _mainGroupId;

        /// <summary>Gets or sets the id of the main group.</summary>
        [DataMember]
        public int MainGroupId
        {
            get { return _mainGroupId; }
            set { SetValue(ref _mainGroupId, value, nameof(MainGroupId)); }
        }

        /// <summary>
        /// Tells whether the other group is the same group of the same main group.
        /// </summary>
        /// <param name="other">The other group.</param>
        public bool ContentEquals(LantavoPageSizeGroup other)
        {
            return other != null && MainGroupId == other.MainGroupId
                && string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tells whether the other group has the same values.
        /// </summary>
        /// <param name="other">The other group.</param>
        /// <param name="ignoreId">Whether the ids may differ.</param>
        /// <param name="ignoreTagType">Whether the tag types may differ.</param>
        public bool ValueEquals(LantavoPageSizeGroup other, bool ignoreId, bool ignoreTagType)
        {
            return ContentEquals(other) && (ignoreId || Id == other.Id) && (ignoreTagType || TagType == other.TagType);
        }
    }
}
