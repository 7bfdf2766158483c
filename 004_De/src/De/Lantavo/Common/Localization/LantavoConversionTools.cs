namespace De.Lantavo.Common.Localization
{
    using System.Globalization;

    /// <summary>
    /// Writes measured values in the unit system a user reads.
    /// </summary>
    public static class LantavoConversionTools
    {
        /// <summary>
        /// Writes an area in the area unit of a unit system.
        /// </summary>
        /// <param name="culture">The culture the number is written in.</param>
        /// <param name="unitsInfo">The unit system.</param>
        /// <param name="omitUnit">Whether the unit's symbol is left out.</param>
        /// <param name="squareMillimeters">The area in square millimetres.</param>
        public static string MakeAreaString(CultureInfo culture, LantavoUnitsInfo unitsInfo, bool omitUnit, double squareMillimeters)
        {
            return unitsInfo.Area.MakeValueStringFromStandard(squareMillimeters, omitUnit, culture);
        }
    }
}
