namespace De.Lantavo.Client.Common
{
    using System;

    using De.Lantavo.Common.Model;

    /// <summary>
    /// Has the histograms a filter chain needs calculated (of a job area, or of a rectangle of it)
    /// and hands each to a callback with the area.
    /// </summary>
    public interface ILantavoFilterChainManager
    {
        /// <summary>
        /// Queues the histogram of a whole area, for its adaptive black and white points.
        /// </summary>
        /// <param name="jobArea">The area.</param>
        /// <param name="callback">Called with the histogram and the area.</param>
        void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> callback);

        /// <summary>
        /// Queues the RGB histogram of a rectangle of an area, for a colour picker.
        /// </summary>
        /// <param name="jobArea">The area.</param>
        /// <param name="rectangle">The picked rectangle of the area.</param>
        /// <param name="callback">Called with the histogram and the area.</param>
        void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoMillimeterRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> callback);

        /// <summary>
        /// Queues the Lab histogram of a rectangle of an area rendered with a print quality, for a
        /// Lab colour picker.
        /// </summary>
        /// <param name="jobArea">The area.</param>
        /// <param name="printQualitySetting">The print quality the area is rendered with.</param>
        /// <param name="rectangle">The picked rectangle of the area.</param>
        /// <param name="callback">Called with the histogram and the area.</param>
        void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoMillimeterRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> callback);
    }
}
