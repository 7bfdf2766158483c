namespace De.Lantavo.Common.Localization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The systems of units the program offers and the one that fits a culture.
    /// </summary>
    public static class LantavoConversion
    {
        /// <summary>
        /// Gets the metric system: areas in square metres.
        /// </summary>
        public static LantavoUnitsInfo MetricSystem { get; } = new LantavoUnitsInfo(false, new LantavoUnit("m²", 1000d * 1000d, 2));

        /// <summary>
        /// Gets the imperial system: areas in square feet.
        /// </summary>
        public static LantavoUnitsInfo ImperialSystem { get; } = new LantavoUnitsInfo(true, new LantavoUnit("ft²", 304.8 * 304.8, 2));

        /// <summary>
        /// Gets the systems of units the program offers.
        /// </summary>
        public static IEnumerable<LantavoUnitsInfo> AvailableSystems { get; } = new[] { MetricSystem, ImperialSystem };

        /// <summary>
        /// Gives the system of units the region of the culture uses (metric where that is unknown).
        /// </summary>
        public static LantavoUnitsInfo GetFallbackSystem(CultureInfo culture)
        {
            if (culture == null || string.IsNullOrEmpty(culture.Name))
            {
                return MetricSystem;
            }

            try
            {
                var specific = culture.IsNeutralCulture ? CultureInfo.CreateSpecificCulture(culture.Name) : culture;
                return new RegionInfo(specific.Name).IsMetric ? MetricSystem : ImperialSystem;
            }
            catch (ArgumentException)
            {
                return MetricSystem;
            }
        }

        /// <summary>
        /// Gives the system of units the region of the culture uses (metric where that is unknown).
        /// </summary>
        public static LantavoUnitsInfo GetFallbackSystem(LantavoCultureWrapper culture)
        {
            return GetFallbackSystem(culture?.Culture);
        }
    }
}
