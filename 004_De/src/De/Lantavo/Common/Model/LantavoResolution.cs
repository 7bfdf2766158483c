namespace De.Lantavo.Common.Model
{
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// A horizontal and a vertical resolution in dots per inch.
    /// </summary>
    [DataContract]
    public class LantavoResolution
    {
        /// <summary>
        /// Creates the resolution 0 x 0 (not known).
        /// </summary>
        public LantavoResolution()
        {
        }

        /// <summary>
        /// Creates a resolution that is the same in both directions.
        /// </summary>
        /// <param name="dpi">The resolution in dots per inch.</param>
        public LantavoResolution(double dpi)
            : this(dpi, dpi)
        {
        }

        /// <summary>
        /// Creates a resolution.
        /// </summary>
        /// <param name="horizontalDpi">The horizontal resolution in dots per inch.</param>
        /// <param name="verticalDpi">The vertical resolution in dots per inch.</param>
        public LantavoResolution(double horizontalDpi, double verticalDpi)
        {
            HorizontalDpi = horizontalDpi;
            VerticalDpi = verticalDpi;
        }

        /// <summary>
        /// The horizontal resolution in dots per inch.
        /// </summary>
        [DataMember]
        public double HorizontalDpi { get; set; }

        /// <summary>
        /// The vertical resolution in dots per inch.
        /// </summary>
        [DataMember]
        public double VerticalDpi { get; set; }

        /// <summary>
        /// The horizontal resolution divided by the vertical one; 1 when the vertical one is 0.
        /// </summary>
        public double AspectRatio => VerticalDpi == 0 ? 1 : HorizontalDpi / VerticalDpi;

        /// <summary>
        /// The resolution as a reader sees it: "300 dpi", or "600 x 300 dpi" when the directions differ.
        /// </summary>
        public string ToInformation()
        {
            return HorizontalDpi == VerticalDpi
                ? string.Format(CultureInfo.CurrentCulture, "{0} dpi", HorizontalDpi)
                : string.Format(CultureInfo.CurrentCulture, "{0} x {1} dpi", HorizontalDpi, VerticalDpi);
        }
    }
}
