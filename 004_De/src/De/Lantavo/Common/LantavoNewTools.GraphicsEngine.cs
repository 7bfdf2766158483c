namespace De.Lantavo.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Helpers of the graphics engine and its worker.
    /// </summary>
    public static partial class LantavoNewTools
    {
        /// <summary>
        /// The folder for temporary files of the program.
        /// </summary>
        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The platform the process runs on.
        /// </summary>
        public static LantavoPlatform GetPlatform()
        {
            return Environment.Is64BitProcess ? LantavoPlatform.X64_64BitOr32BitOs : LantavoPlatform.X86_32Bit;
        }
    }
}
