namespace De.Lantavo.Common.Localization
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A unit values are shown in, converted from the unit the program keeps them in (its standard unit).
    /// </summary>
    public class LantavoUnit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoUnit"/> class.
        /// </summary>
        /// <param name="symbol">The symbol written after a value, for example m².</param>
        /// <param name="standardPerUnit">How many standard units make one of this unit.</param>
        /// <param name="decimals">The decimals a value of this unit is rounded to.</param>
        public LantavoUnit(string symbol, double standardPerUnit, int decimals)
        {
            Symbol = symbol;
            StandardPerUnit = standardPerUnit;
            Decimals = decimals;
        }

        /// <summary>
        /// Gets the symbol written after a value.
        /// </summary>
        public string Symbol { get; }

        /// <summary>
        /// Gets how many standard units make one of this unit.
        /// </summary>
        public double StandardPerUnit { get; }

        /// <summary>
        /// Gets the decimals a value of this unit is rounded to.
        /// </summary>
        public int Decimals { get; }

        /// <summary>
        /// Converts a value in the standard unit into this unit, rounded to its decimals.
        /// </summary>
        public double FromStandardRounded(double standardValue)
        {
            return Math.Round(standardValue / StandardPerUnit, Decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Writes a value given in the standard unit in this unit, for example "2.50 m²".
        /// </summary>
        /// <param name="standardValue">The value in the standard unit.</param>
        /// <param name="omitUnit">Whether the symbol is left off.</param>
        /// <param name="culture">The culture the number is written in.</param>
        public string MakeValueStringFromStandard(double standardValue, bool omitUnit, CultureInfo culture)
        {
            string value = FromStandardRounded(standardValue).ToString("N" + Decimals, culture ?? CultureInfo.CurrentCulture);
            return omitUnit ? value : value + " " + Symbol;
        }
    }
}
