namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The colour depths a file format can store.
    /// </summary>
    [Flags]
    public enum LantavoColorDepths
    {
        /// <summary>None.</summary>
        None = 0,

        /// <summary>1 bit (black and white).</summary>
        Bits1 = 1,

        /// <summary>8 bits (grey).</summary>
        Bits8 = 2,

        /// <summary>24 bits (colour).</summary>
        Bits24 = 4,
    }
}
