namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// One lock per key (for example per output file), taken and given back by any thread: a lock acquired
    /// on one thread may be released on another, as when a command's handler finishes the work it began.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys.</typeparam>
    public sealed class LantavoConcurrentLockCatalog<TKey> : IDisposable
    {
        private readonly Dictionary<TKey, Entry> _entries = new Dictionary<TKey, Entry>();
        private bool _disposed;

        /// <summary>
        /// Waits until the lock of the key is free and takes it.
        /// </summary>
        /// <param name="key">The key.</param>
        public void AcquireLock(TKey key)
        {
            Entry entry;
            lock (_entries)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (!_entries.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    _entries.Add(key, entry);
                }

                entry.Users++;
            }

            entry.Semaphore.Wait();
        }

        /// <summary>
        /// Gives the lock of the key back.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <exception cref="InvalidOperationException">The lock of the key is not taken.</exception>
        public void ReleaseLock(TKey key)
        {
            lock (_entries)
            {
                if (_disposed)
                {
                    return;
                }

                if (!_entries.TryGetValue(key, out Entry entry))
                {
                    throw new InvalidOperationException("The lock is not taken.");
                }

                entry.Users--;
                if (entry.Users == 0)
                {
                    _entries.Remove(key);
                    entry.Semaphore.Dispose();
                }
                else
                {
                    entry.Semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Frees the catalog; the locks taken are dropped.
        /// </summary>
        public void Dispose()
        {
            lock (_entries)
            {
                _disposed = true;
                _entries.Clear();
            }
        }

        private sealed class Entry
        {
            public readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

            public int Users;
        }
    }
}
