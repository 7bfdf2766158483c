namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An item of an accounting tag that jobs are accounted to; like a user it may be protected by a password.
    /// </summary>
    [DataContract]
    public class LantavoAccountingItem : IRecognizeCredentials
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name shown.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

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
        /// Gets or sets the password in plain text, as a client gives it to set it; the user accounting
        /// makes the secrets from it and clears it.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the salt of the secret the server checks the password with; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ServerAuthenticationSalt { get; set; }

        /// <summary>
        /// Gets or sets the secret the server checks the password with; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ServerAuthenticationSecret { get; set; }

        /// <summary>
        /// Gets or sets the salt of the client's secret of the password; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ClientAuthenticationSalt { get; set; }

        /// <summary>
        /// Gets or sets the client's secret of the password; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ClientAuthenticationSecret { get; set; }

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
