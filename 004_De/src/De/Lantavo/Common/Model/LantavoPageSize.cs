namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A page size (width and height in millimeters, portrait) in a page size group.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoPageSizeHelper))]
    public class LantavoPageSize : LantavoListEntry<LantavoPageSize>
    {
        private double _width;
        private double _height;
        private int _groupId;
        private string _shortName;

        /// <summary>Gets or sets the width in millimeters; -1 for none.</summary>
        [DataMember]
        public double Width
        {
            get { return _width; }
            set { SetValue(ref _width, value, nameof(Width)); }
        }

        /// <summary>Gets or sets the height in millimeters; -1 for none.</summary>
        [DataMember]
        public double Height
        {
            get { return _height; }
            set { SetValue(ref _height, value, nameof(Height)); }
        }

        /// <summary>Gets or sets the id of the page size group.</summary>
        [DataMember]
        public int GroupId
        {
            get { return _groupId; }
            set { SetValue(ref _groupId, value, nameof(GroupId)); }
        }

        /// <summary>Gets or sets the short name (for example A4).</summary>
        [DataMember]
        public string ShortName
        {
            get { return _shortName; }
            set { SetValue(ref _shortName, value, nameof(ShortName)); }
        }

        /// <summary>
        /// Tells whether the other page size has the same size.
        /// </summary>
        /// <param name="other">The other page size.</param>
        public bool ContentEquals(LantavoPageSize other)
        {
            return other != null && Width.Equals(other.Width) && Height.Equals(other.Height);
        }

        /// <summary>
        /// Tells whether the other page size has the same name, size and group.
        /// </summary>
        /// <param name="other">The other page size.</param>
        /// <param name="ignoreId">Whether the ids may differ.</param>
        /// <param name="ignoreTagType">Whether the tag types may differ.</param>
        public bool ValueEquals(LantavoPageSize other, bool ignoreId, bool ignoreTagType)
        {
            return other != null && ContentEquals(other) && GroupId == other.GroupId
                && string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase)
                && (ignoreId || Id == other.Id) && (ignoreTagType || TagType == other.TagType);
        }
    }
}
