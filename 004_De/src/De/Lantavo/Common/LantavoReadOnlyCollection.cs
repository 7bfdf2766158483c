namespace De.Lantavo.Common
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A read-only view of a list.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class LantavoReadOnlyCollection<T> : ReadOnlyCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoReadOnlyCollection{T}"/> class over the given list.
        /// </summary>
        /// <param name="list">The list that is shown.</param>
        public LantavoReadOnlyCollection(IList<T> list)
            : base(list)
        {
        }
    }
}
