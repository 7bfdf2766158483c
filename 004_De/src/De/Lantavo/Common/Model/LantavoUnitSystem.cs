namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The unit system in which the accounting log states areas and sizes.
    /// </summary>
    public enum LantavoUnitSystem
    {
        /// <summary>Square metres; written as "M" into the accounting log.</summary>
        Metric = 0,

        /// <summary>Square feet; written as "E" into the accounting log.</summary>
        English = 1,

        /// <summary>The name under which the accounting log reader knows <see cref="English"/>.</summary>
        British = English,
    }
}
