namespace De.Lantavo.Common
{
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
    }
}
