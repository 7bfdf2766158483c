namespace De.Lantavo.Client.Common
{
    using System;
    using System.Linq;

    using De.Lantavo.Common.Model;

    /// <summary>
    /// Writes what a histogram tells into a print quality: the adaptive black and white points of a
    /// whole area, and the colours picked from a rectangle of it.
    /// </summary>
    public static class LantavoFilterChainManager
    {
        /// <summary>
        /// Calculates the adaptive black and white points of a filter chain from the area's
        /// histogram. An adaptive black point is the value below which the point's fraction (per
        /// mille) of the pixels lie, an adaptive white point the value above which it lies; a
        /// colorized point gets one value per channel, another one grey value that clips no channel
        /// more than the fraction. A point that is not adaptive keeps its value.
        /// </summary>
        /// <param name="histogram">The histogram of the area.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        /// <param name="colorMode">Gray for the grey filter chain; otherwise the RGB filter chain.</param>
        public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting, LantavoColorMode colorMode)
        {
            var filterChain = colorMode == LantavoColorMode.Gray ? printQualitySetting.FilterChainGray : printQualitySetting.FilterChainRgb;
            var blackWhitePoint = filterChain.BlackWhitePoint;
            var channels = Channels(histogram);
            bool gray = colorMode == LantavoColorMode.Gray;

            if (blackWhitePoint.BlackPoint.IsAdaptive)
            {
                var values = channels.Select(x => (double)Cut(x, blackWhitePoint.BlackPoint.Fraction, false)).ToArray();
                blackWhitePoint.BlackPoint.Value = PointValue(values, values.Min(), blackWhitePoint.BlackPoint.IsColorized && !gray);
            }

            if (blackWhitePoint.WhitePoint.IsAdaptive)
            {
                var values = channels.Select(x => (double)Cut(x, blackWhitePoint.WhitePoint.Fraction, true)).ToArray();
                blackWhitePoint.WhitePoint.Value = PointValue(values, values.Max(), blackWhitePoint.WhitePoint.IsColorized && !gray);
            }
        }

        /// <summary>
        /// Adds the mean colour of the picked rectangle (a Lab histogram) to the colour exchange of
        /// the Lab filter chain, replaced by itself until the user sets the new colour, and switches
        /// the exchange on.
        /// </summary>
        /// <param name="histogram">The Lab histogram of the picked rectangle.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        public static void ApplyColorPickerLabColorExchange(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            var lab = (LantavoHistogramLab)histogram;
            var color = new LantavoLabColorValue(Mean(lab.LChannel) / 2.55, Mean(lab.AChannel) - 128, Mean(lab.BChannel) - 128);
            var colorExchange = printQualitySetting.FilterChainLab.ColorExchange;
            colorExchange.ColorExchanges.Add(new LantavoColorExchange
            {
                SourceColor = color,
                TargetColor = new LantavoLabColorValue(color.ValueL, color.ValueA, color.ValueB),
            });
            colorExchange.Active = true;
        }

        /// <summary>
        /// Sets the black point of the RGB filter chain to the mean colour of the picked rectangle.
        /// </summary>
        /// <param name="histogram">The histogram of the picked rectangle.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPickedPoint(printQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint, histogram, false);
        }

        /// <summary>
        /// Sets the white point of the RGB filter chain to the mean colour of the picked rectangle.
        /// </summary>
        /// <param name="histogram">The histogram of the picked rectangle.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPickedPoint(printQualitySetting.FilterChainRgb.BlackWhitePoint.WhitePoint, histogram, false);
        }

        /// <summary>
        /// Adds the mean colour of the picked rectangle to the grey correction of the RGB filter
        /// chain (a colour that is to print grey) and switches the correction on.
        /// </summary>
        /// <param name="histogram">The histogram of the picked rectangle.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            var means = Channels(histogram).Select(Mean).ToArray();
            var greyCorrection = printQualitySetting.FilterChainRgb.GreyCorrection;
            greyCorrection.GreyCorrections.Add(new LantavoGreyCorrection { Value = new LantavoColorQuad(means[0], means[1], means[2], 0) });
            greyCorrection.Active = true;
        }

        /// <summary>
        /// Sets the black point of the grey filter chain to the mean grey of the picked rectangle.
        /// </summary>
        /// <param name="histogram">The histogram of the picked rectangle.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPickedPoint(printQualitySetting.FilterChainGray.BlackWhitePoint.BlackPoint, histogram, true);
        }

        /// <summary>
        /// Sets the white point of the grey filter chain to the mean grey of the picked rectangle.
        /// </summary>
        /// <param name="histogram">The histogram of the picked rectangle.</param>
        /// <param name="printQualitySetting">The print quality of the area.</param>
        public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPickedPoint(printQualitySetting.FilterChainGray.BlackWhitePoint.WhitePoint, histogram, true);
        }

        /// <summary>
        /// A picked point is fixed: it takes the rectangle's mean colour (a colorized point) or mean grey.
        /// </summary>
        private static void SetPickedPoint(LantavoBlackWhitePointSetting point, LantavoHistogram histogram, bool gray)
        {
            var means = Channels(histogram).Select(Mean).ToArray();
            point.IsAdaptive = false;
            point.Value = PointValue(means, means.Average(), point.IsColorized && !gray);
        }

        private static LantavoColorQuad PointValue(double[] values, double grayValue, bool colorized)
        {
            return colorized ? new LantavoColorQuad(values[0], values[1], values[2], 0) : new LantavoColorQuad(grayValue, grayValue, grayValue, 0);
        }

        /// <summary>
        /// The channels of an RGB histogram, or the lightness of a Lab histogram three times.
        /// </summary>
        private static int[][] Channels(LantavoHistogram histogram)
        {
            switch (histogram)
            {
                case LantavoHistogramRgb rgb:
                    return new[] { rgb.RedChannel.HistogramData, rgb.GreenChannel.HistogramData, rgb.BlueChannel.HistogramData };
                case LantavoHistogramLab lab:
                    return new[] { lab.LChannel.HistogramData, lab.LChannel.HistogramData, lab.LChannel.HistogramData };
                default:
                    throw new ArgumentException($"Unsupported histogram {histogram?.GetType().Name ?? "null"}", nameof(histogram));
            }
        }

        /// <summary>
        /// The value that cuts off a fraction (per mille) of the pixels from the dark end, or from the light end.
        /// </summary>
        private static int Cut(int[] data, double fractionPerMille, bool fromLight)
        {
            double limit = data.Sum(x => (double)x) * fractionPerMille / 1000.0;
            double counted = 0;
            for (int i = 0; i < data.Length; i++)
            {
                int value = fromLight ? data.Length - 1 - i : i;
                counted += data[value];
                if (counted > limit)
                {
                    return value;
                }
            }

            return fromLight ? data.Length - 1 : 0;
        }

        private static double Mean(LantavoHistogramChannel channel)
        {
            return Mean(channel.HistogramData);
        }

        private static double Mean(int[] data)
        {
            double count = data.Sum(x => (double)x);
            return count == 0 ? 0 : data.Select((number, value) => (double)number * value).Sum() / count;
        }
    }
}
