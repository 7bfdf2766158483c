namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// Conversions of the values of the filter and PostScript settings into the values of the engine.
    /// </summary>
    public static class LantavoFilterValueExtensions
    {
        private const double MillimeterPerInch = 25.4;
        private const double LabGammaStepsPerDoubling = 10d;

        /// <summary>
        /// Converts a level of the adaptive sharpen and smooth filter (in percent) into the engine's strength factor.
        /// </summary>
        /// <param name="level">The level in percent.</param>
        public static double DescreenValueToStrength(this double level)
        {
            return level / 100d;
        }

        /// <summary>
        /// Converts a gamma index of a Lab half axis into a gamma value: index 0 gives 1 (unchanged), every
        /// ten steps up halve the gamma (more saturation), every ten steps down double it.
        /// </summary>
        /// <param name="index">The gamma index.</param>
        public static double LabGammaIndexToValue(this int index)
        {
            return Math.Pow(2d, -index / LabGammaStepsPerDoubling);
        }

        /// <summary>
        /// Converts a contrast setting into the engine's contrast index of the Lab lightness, which
        /// runs from -100 to 100.
        /// </summary>
        /// <param name="contrast">The contrast setting.</param>
        public static int LabSetContrastToIndex(this int contrast)
        {
            return Math.Max(-100, Math.Min(100, contrast));
        }

        /// <summary>
        /// Converts the minimum line width of a PostScript setting into millimetres at a render resolution.
        /// </summary>
        /// <param name="minLineWidth">The minimum line width.</param>
        /// <param name="dpi">The render resolution in dots per inch.</param>
        /// <returns>The width in millimetres; 0 when lines are not widened or the resolution is not known.</returns>
        public static double PostscriptMinimumLineWidthToMillimeter(this LantavoPostscriptMinLineWidth minLineWidth, double dpi)
        {
            if (dpi <= 0)
            {
                return 0;
            }

            return (int)minLineWidth / dpi * MillimeterPerInch;
        }
    }
}
