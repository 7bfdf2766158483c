namespace De.Lantavo.Common.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// Gives the scale factors offered as scaling presets (1.0 for 100 %).
    /// </summary>
    public interface ILantavoScaleFactorsProvider
    {
        /// <summary>
        /// Gets the scale factors, in the order they are offered.
        /// </summary>
        IEnumerable<double> ScaleFactors { get; }
    }
}
