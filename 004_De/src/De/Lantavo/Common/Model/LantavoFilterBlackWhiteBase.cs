namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The base of the filters that move the black and the white point of an image.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoFilterBlackWhitePoint))]
    [KnownType(typeof(LantavoFilterSnapBlackWhite))]
    public abstract class LantavoFilterBlackWhiteBase
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        protected LantavoFilterBlackWhiteBase()
        {
            BlackPoint = new LantavoBlackWhitePointSetting();
            WhitePoint = new LantavoBlackWhitePointSetting();
        }

        /// <summary>
        /// The black point.
        /// </summary>
        [DataMember]
        public LantavoBlackWhitePointSetting BlackPoint { get; set; }

        /// <summary>
        /// The white point.
        /// </summary>
        [DataMember]
        public LantavoBlackWhitePointSetting WhitePoint { get; set; }

        /// <summary>
        /// Creates the black and the white colour of the filter; a point that is not set gives black (0) or white (255).
        /// </summary>
        /// <returns>Whether the colours differ from pure black and pure white, and the two colours.</returns>
        public (bool, LantavoRgbColorValue, LantavoRgbColorValue) CreateFractionedBlackWhiteColor()
        {
            var black = ToColor(BlackPoint, 0);
            var white = ToColor(WhitePoint, 255);
            bool fracted = black.ValueR != 0 || black.ValueG != 0 || black.ValueB != 0 || white.ValueR != 255 || white.ValueG != 255 || white.ValueB != 255;
            return (fracted, black, white);
        }

        /// <summary>
        /// Creates the black and the white grey value of the filter; a point that is not set gives 0 or 255.
        /// </summary>
        /// <returns>Whether the values differ from 0 and 255, and the two values.</returns>
        public (bool, short, short) CreateFractionedBlackWhiteGray()
        {
            short black = ToGray(BlackPoint, 0);
            short white = ToGray(WhitePoint, 255);
            return (black != 0 || white != 255, black, white);
        }

        /// <summary>
        /// Tells whether a point must be calculated from the histogram of the image.
        /// </summary>
        public bool NeedAdaptiveCalculation()
        {
            return (BlackPoint != null && BlackPoint.IsAdaptive) || (WhitePoint != null && WhitePoint.IsAdaptive);
        }

        private static short ToGray(LantavoBlackWhitePointSetting point, short unset)
        {
            if (point?.Value == null || point.Value.Value0 < 0)
            {
                return unset;
            }

            return Convert.ToInt16(Math.Min(255, point.Value.Value0));
        }

        private static LantavoRgbColorValue ToColor(LantavoBlackWhitePointSetting point, short unset)
        {
            short gray = ToGray(point, unset);
            if (point?.Value == null || point.Value.Value0 < 0 || !point.IsColorized)
            {
                return new LantavoRgbColorValue(gray, gray, gray);
            }

            return new LantavoRgbColorValue(gray, Math.Min(255, Math.Max(0, point.Value.Value1)), Math.Min(255, Math.Max(0, point.Value.Value2)));
        }
    }
}
