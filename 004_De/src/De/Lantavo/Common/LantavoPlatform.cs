namespace De.Lantavo.Common
{
    /// <summary>
    /// The platform the program runs on, as far as native code depends on it.
    /// </summary>
    public enum LantavoPlatform
    {
        /// <summary>
        /// A 32 bit process.
        /// </summary>
        X86_32Bit,

        /// <summary>
        /// A 64 bit process (on a 64 bit operating system).
        /// </summary>
        X64_64BitOr32BitOs,
    }
}
