using De.Lantavo.Common.Model;
using System.Threading;

namespace De.Lantavo.Server
{
    /// <summary>
    /// <para>Helper class for managing <see cref="T"/> entries, which are visible to all <see cref="LantavoUser"/> independent of its Owner.</para>
    /// <para><inheritdoc cref="LantavoSystemUserSubManager{T}"/></para>
    /// </summary>
    public abstract class LantavoPresetSubManager<T> : LantavoSystemUserSubManager<T> where T : ILantavoListEntry
    {
        #region Construction, Initialization and Disposal

        /// <summary>
        /// Creates a new instance of <see cref="LantavoPresetSubManager{T}"/>
        /// </summary>
        /// <inheritdoc/>
        protected LantavoPresetSubManager(string listDirectory, string listFileName, bool enforceOneActiveItem, ReaderWriterLockSlim readerWriterLock, bool userFileEnabled)
            : base(listDirectory, listFileName, 3, enforceOneActiveItem, readerWriterLock, userFileEnabled)
        {
        }
        #endregion
    }
}
