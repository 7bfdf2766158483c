namespace De.Lantavo.Common.Localization
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A culture the program offers its texts in.
    /// </summary>
    public class LantavoCultureWrapper
    {
        /// <summary>
        /// Initializes a new instance for the culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public LantavoCultureWrapper(CultureInfo culture)
        {
            Culture = culture ?? throw new ArgumentNullException(nameof(culture));
        }

        /// <summary>Gets the culture.</summary>
        public CultureInfo Culture { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            return Culture.Name;
        }
    }
}
