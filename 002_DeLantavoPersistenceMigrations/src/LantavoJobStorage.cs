namespace De.Lantavo.Persistence
{
    using System;
    using System.Threading;

    using De.Lantavo.Common;

    /// <summary>
    /// Stores job items and file details in the job database; database writes wait in a task queue.
    /// </summary>
    public static class LantavoJobStorage
    {
        private static int _databaseTasksQueueCount;

        /// <summary>
        /// Occurs when the number of waiting database tasks has changed.
        /// </summary>
        public static event EventHandler<EventArgs> DatabaseTasksQueueCountChanged;

        /// <summary>
        /// Gets the number of database tasks waiting in the queue.
        /// </summary>
        public static int DatabaseTasksQueueCount
        {
            get { return Volatile.Read(ref _databaseTasksQueueCount); }
        }

        /// <summary>
        /// Adds the given amount (negative when tasks are done) to the queue count and tells the listeners.
        /// </summary>
        /// <param name="delta">The change of the count.</param>
        private static void ChangeDatabaseTasksQueueCount(int delta)
        {
            Interlocked.Add(ref _databaseTasksQueueCount, delta);
            LantavoNewToolsPortable.Raise(DatabaseTasksQueueCountChanged, null, EventArgs.Empty);
        }
    }
}
