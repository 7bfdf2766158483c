namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Compares two values for equality through a delegate. All values give the same hash code, so the comparer
    /// serves comparisons one by one (as Contains makes them), not the hashing of many values.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public class LantavoDelegateComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        /// <summary>
        /// Creates a comparer.
        /// </summary>
        /// <param name="equals">Whether two values are equal.</param>
        public LantavoDelegateComparer(Func<T, T, bool> equals)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
        }

        /// <summary>
        /// Gives whether two values are equal; two nulls are, a null and a value are not.
        /// </summary>
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return _equals(x, y);
        }

        /// <summary>
        /// Gives the same hash code for all values.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
