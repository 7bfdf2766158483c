namespace De.Lantavo.Common
{
    /// <summary>
    /// Helpers of the client types.
    /// </summary>
    public static class LantavoClientTypesExtensions
    {
        /// <summary>
        /// Tells whether the client types share at least one flag with the given ones.
        /// </summary>
        /// <param name="current">The client types.</param>
        /// <param name="other">The flags to look for.</param>
        public static bool HasAny(this LantavoClientTypes current, LantavoClientTypes other)
        {
            return (current & other) != LantavoClientTypes.None;
        }
    }
}
