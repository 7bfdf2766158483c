namespace De.Lantavo.Common.Localization
{
    using System.Globalization;

    /// <summary>
    /// The localization of the running program.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Gives the system of units of the culture the program currently runs in.
        /// </summary>
        public static LantavoUnitsInfo GetCurrentSystem()
        {
            return LantavoConversion.GetFallbackSystem(CultureInfo.CurrentCulture);
        }
    }
}
