namespace De.Lantavo.Server
{
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Adding, updating and removing entries of <see cref="LantavoListXml{T}"/>: each change is
    /// written to the file at once and announced through ListChanged.
    /// </summary>
    public partial class LantavoListXml<T>
    {
        /// <summary>
        /// The content of each entry as last stored, so an entry changed in place is still seen as changed.
        /// </summary>
        private readonly Dictionary<int, string> _storedContents = new Dictionary<int, string>();

        /// <summary>
        /// Adds an entry. An entry without an id (0 or less) gets the next free id of this list's
        /// range; an entry whose id is already in the list is not added.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the entry was added.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The id lies outside the range of this list.</exception>
        /// <exception cref="OverflowException">The list is full.</exception>
        public bool AddListEntry(T listEntry)
        {
            if (listEntry == null)
            {
                throw new ArgumentNullException(nameof(listEntry));
            }

            this.ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                if (this._locked)
                {
                    return false;
                }
                if (listEntry.Id <= 0)
                {
                    listEntry.Id = Math.Max(this._baseId - 1, this._list.Count == 0 ? 0 : this._list.Max(x => x.Id)) + 1;
                }
                if (listEntry.Id < this._baseId || listEntry.Id - this._baseId >= this._maximumCountEntries)
                {
                    throw new ArgumentOutOfRangeException(nameof(listEntry), listEntry.Id, "The id lies outside the range of the list.");
                }
                if (this._list.Count >= this._maximumCountEntries)
                {
                    throw new OverflowException("The requested list-entry could not be put into the list because the list is full.");
                }
                if (this._list.Any(x => x.Id == listEntry.Id))
                {
                    return false;
                }

                this.ApplyActiveState(listEntry);
                this.ReaderWriterLock.EnterWriteLock();
                try
                {
                    listEntry.ReaderWriterLock = this.ReaderWriterLock;
                    this._list.Add(listEntry);
                    this._list.Sort((x, y) => x.Id.CompareTo(y.Id));
                    this._storedContents[listEntry.Id] = ContentOf(listEntry);
                    this.WriteXmlFile();
                }
                finally
                {
                    this.ReaderWriterLock.ExitWriteLock();
                }
            }
            finally
            {
                this.ReaderWriterLock.ExitUpgradeableReadLock();
            }

            this.OnEntriesChanged();
            return true;
        }

        /// <summary>
        /// Replaces the stored entry of the same id when its content differs.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether the list changed; false when no entry has the id or nothing differs.</returns>
        public bool UpdateListEntry(T listEntry)
        {
            if (listEntry == null)
            {
                throw new ArgumentNullException(nameof(listEntry));
            }

            this.ReaderWriterLock.EnterUpgradeableReadLock();
            try
            {
                int position = this._list.FindIndex(x => x.Id == listEntry.Id);
                if (this._locked || position < 0)
                {
                    return false;
                }
                T storedEntry = this._list[position];
                string content = ContentOf(listEntry);
                string storedContent;
                if (!ReferenceEquals(storedEntry, listEntry))
                {
                    storedContent = ContentOf(storedEntry);
                }
                else if (!this._storedContents.TryGetValue(listEntry.Id, out storedContent))
                {
                    storedContent = null;
                }
                if (storedContent == content)
                {
                    return false;
                }

                this.ReaderWriterLock.EnterWriteLock();
                try
                {
                    // The stored entry keeps its identity and type (a caller may pass a derived
                    // helper object); only the values of the list's entry type are taken over.
                    foreach (PropertyInfo property in DataMembers)
                    {
                        property.SetValue(storedEntry, property.GetValue(listEntry));
                    }
                    this._storedContents[listEntry.Id] = content;
                    this.WriteXmlFile();
                    this.StoreActiveState(storedEntry);
                }
                finally
                {
                    this.ReaderWriterLock.ExitWriteLock();
                }
            }
            finally
            {
                this.ReaderWriterLock.ExitUpgradeableReadLock();
            }

            this.OnEntriesChanged();
            return true;
        }

        /// <summary>
        /// Removes the stored entry of the same id and writes the file; raises no event, the caller does.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        /// <returns>Whether an entry was removed.</returns>
        protected bool RemoveEntry(T listEntry)
        {
            this.ReaderWriterLock.EnterWriteLock();
            try
            {
                if (this._locked || this._list.RemoveAll(x => x.Id == listEntry.Id) == 0)
                {
                    return false;
                }
                this._storedContents.Remove(listEntry.Id);
                this.WriteXmlFile();
                return true;
            }
            finally
            {
                this.ReaderWriterLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Announces an added or updated entry through ListChanged; a derived list that declares ListChanged again
        /// announces it through its own, as it does its removals.
        /// </summary>
        protected virtual void OnEntriesChanged()
        {
            this.OnListChanged();
        }

        /// <summary>
        /// Gives an entry that is being added the active state and order kept for its id, if any.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        protected virtual void ApplyActiveState(T listEntry)
        {
        }

        /// <summary>
        /// Keeps the active state and order of an updated entry.
        /// </summary>
        /// <param name="listEntry">The entry.</param>
        protected virtual void StoreActiveState(T listEntry)
        {
        }

        /// <summary>
        /// Gets the data members of the list's entry type.
        /// </summary>
        private static IEnumerable<PropertyInfo> DataMembers => typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(x => x.CanRead && x.CanWrite && x.IsDefined(typeof(DataMemberAttribute), true));

        /// <summary>
        /// Gives the values of the data members of the list's entry type as text, to compare entries.
        /// </summary>
        private static string ContentOf(T listEntry)
        {
            var content = new StringBuilder();
            foreach (PropertyInfo property in DataMembers)
            {
                var serializer = new DataContractSerializer(property.PropertyType);
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, property.GetValue(listEntry));
                    content.Append(property.Name).Append('=').Append(Convert.ToBase64String(stream.ToArray())).Append(';');
                }
            }
            return content.ToString();
        }
    }
}
