namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Threading;

    /// <summary>
    /// Base of the entries of the XML lists.
    /// </summary>
    [DataContract]
    public abstract class LantavoListEntry : ILantavoListEntry
    {
        private int _id;
        private int _index;
        private string _displayName;
        private bool _isActive;
        private bool _isVisible = true;
        private bool _isPrivate;
        private int _order;
        private LantavoTagType _tagType;

        /// <summary>
        /// Gets the order the lists are sorted in: by <see cref="Order"/>, then by id.
        /// </summary>
        public static IComparer<ILantavoListEntry> SortComparer { get; } = Comparer<ILantavoListEntry>.Create(
            (x, y) => x.Order != y.Order ? x.Order.CompareTo(y.Order) : x.Id.CompareTo(y.Id));

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        [DataMember]
        public int Id
        {
            get { return _id; }
            set { SetValue(ref _id, value, nameof(Id)); }
        }

        /// <inheritdoc />
        public int DataContextId => Id;

        /// <inheritdoc />
        [DataMember]
        public int Index
        {
            get { return _index; }
            set { SetValue(ref _index, value, nameof(Index)); }
        }

        /// <inheritdoc />
        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { SetValue(ref _displayName, value, nameof(DisplayName)); }
        }

        /// <inheritdoc />
        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { SetValue(ref _isActive, value, nameof(IsActive)); }
        }

        /// <inheritdoc />
        [DataMember]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetValue(ref _isVisible, value, nameof(IsVisible)); }
        }

        /// <inheritdoc />
        [DataMember]
        public bool IsPrivate
        {
            get { return _isPrivate; }
            set { SetValue(ref _isPrivate, value, nameof(IsPrivate)); }
        }

        /// <inheritdoc />
        [DataMember]
        public int Order
        {
            get { return _order; }
            set { SetValue(ref _order, value, nameof(Order)); }
        }

        /// <inheritdoc />
        [DataMember]
        public LantavoTagType TagType
        {
            get { return _tagType; }
            set { SetValue(ref _tagType, value, nameof(TagType)); }
        }

        /// <inheritdoc />
        [IgnoreDataMember]
        public ReaderWriterLockSlim ReaderWriterLock { get; set; }

        /// <inheritdoc />
        public bool IsSameIdAndTagType(ILantavoListEntry other)
        {
            return other != null && Id == other.Id && TagType == other.TagType;
        }

        /// <summary>
        /// Sets a property and tells the listeners when its value changed.
        /// </summary>
        /// <typeparam name="TValue">The type of the property.</typeparam>
        /// <param name="field">The field of the property.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">The name of the property.</param>
        protected void SetValue<TValue>(ref TValue field, TValue value, string propertyName)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _isVisible = true;
        }
    }
}
