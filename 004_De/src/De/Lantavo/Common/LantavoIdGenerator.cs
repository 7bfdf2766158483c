namespace De.Lantavo.Common
{
    /// <summary>
    /// Gives the ids of new jobs and their parts (Int64) and of sheets (Int32). Until it is seeded with the highest
    /// ids in use, the ids it gives are temporary: negative, counting down from -1.
    /// </summary>
    public static class LantavoIdGenerator
    {
        private static readonly object _sync = new object();
        private static long _lastInt64;
        private static int _lastInt32;
        private static bool _nonTemporary;

        /// <summary>
        /// Seeds the generator with the highest ids in use; the ids it gives from then on follow them.
        /// </summary>
        /// <param name="lastUsedInt64">The highest Int64 id in use.</param>
        /// <param name="lastUsedInt32">The highest Int32 id in use.</param>
        /// <returns>True when seeded now; false when it had been seeded before, which leaves it as it was.</returns>
        public static bool InitializeNonTemporary(long lastUsedInt64, int lastUsedInt32)
        {
            lock (_sync)
            {
                if (_nonTemporary)
                {
                    return false;
                }

                _lastInt64 = lastUsedInt64;
                _lastInt32 = lastUsedInt32;
                _nonTemporary = true;
                return true;
            }
        }

        /// <summary>
        /// Gives a new Int64 id.
        /// </summary>
        public static long NextInt64()
        {
            lock (_sync)
            {
                return _nonTemporary ? ++_lastInt64 : --_lastInt64;
            }
        }

        /// <summary>
        /// Gives a new Int32 id.
        /// </summary>
        public static int NextInt32()
        {
            lock (_sync)
            {
                return _nonTemporary ? ++_lastInt32 : --_lastInt32;
            }
        }
    }
}
