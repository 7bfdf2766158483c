namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The unit of a feeder's remaining paper.
    /// </summary>
    public enum LantavoFeederUnit
    {
        /// <summary>No unit.</summary>
        Unknown = 0,

        /// <summary>Millimetres.</summary>
        Millimeter = 1,
    }
}
