namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// An entry of a list that is kept within a size limit by dropping the entries used longest ago.
    /// </summary>
    public interface ILantavoSizedListEntry
    {
        /// <summary>Gets the size the entry takes, in bytes.</summary>
        long Size { get; }

        /// <summary>Gets when the entry was last used.</summary>
        DateTime LastUse { get; }
    }
}
