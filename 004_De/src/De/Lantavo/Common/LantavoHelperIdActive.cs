namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An id with its active state, its order and an optional unique name, as kept in the id lists.
    /// </summary>
    [DataContract]
    public class LantavoHelperIdActive
    {
        /// <summary>Initializes an empty entry.</summary>
        public LantavoHelperIdActive()
        {
        }

        /// <summary>Initializes an entry.</summary>
        /// <param name="id">The id.</param>
        /// <param name="isActive">Whether the entry is active.</param>
        /// <param name="order">The order.</param>
        public LantavoHelperIdActive(int id, bool isActive, int order)
            : this(id, isActive, order, null)
        {
        }

        /// <summary>Initializes an entry with a unique name.</summary>
        /// <param name="id">The id.</param>
        /// <param name="isActive">Whether the entry is active.</param>
        /// <param name="order">The order.</param>
        /// <param name="uniqueName">The unique name.</param>
        public LantavoHelperIdActive(int id, bool isActive, int order, string uniqueName)
        {
            Id = id;
            IsActive = isActive;
            Order = order;
            UniqueName = uniqueName;
        }

        /// <summary>Initializes a copy of an entry.</summary>
        /// <param name="source">The entry to copy.</param>
        public LantavoHelperIdActive(LantavoHelperIdActive source)
        {
            CopyFrom(source ?? throw new ArgumentNullException(nameof(source)));
        }

        /// <summary>Gets or sets the id.</summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>Gets or sets whether the entry is active.</summary>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>Gets or sets the order.</summary>
        [DataMember]
        public int Order { get; set; }

        /// <summary>Gets or sets the unique name.</summary>
        [DataMember]
        public string UniqueName { get; set; }

        /// <summary>Tells whether the other entry holds the same values.</summary>
        /// <param name="other">The other entry.</param>
        public bool IsEqualTo(LantavoHelperIdActive other)
        {
            return other != null && Id == other.Id && IsActive == other.IsActive && Order == other.Order
                && string.Equals(UniqueName, other.UniqueName, StringComparison.Ordinal);
        }

        /// <summary>Takes over the values of the other entry.</summary>
        /// <param name="source">The other entry.</param>
        public void CopyFrom(LantavoHelperIdActive source)
        {
            Id = source.Id;
            IsActive = source.IsActive;
            Order = source.Order;
            UniqueName = source.UniqueName;
        }
    }
}
