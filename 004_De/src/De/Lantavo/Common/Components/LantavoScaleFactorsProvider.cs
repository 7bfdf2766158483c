namespace De.Lantavo.Common.Components
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Gives the scale factors of the application setting <c>ScalingPresetFactors</c> (separated by semicolons,
    /// 1.0 for 100 %); none where the setting is missing.
    /// </summary>
    public class LantavoScaleFactorsProvider : ILantavoScaleFactorsProvider
    {
        /// <inheritdoc />
        public IEnumerable<double> ScaleFactors =>
            (ConfigurationManager.AppSettings["ScalingPresetFactors"] ?? string.Empty)
                .Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture))
                .ToList();
    }
}
