namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// Conversions of millimetre values into pixels, and placement of panels.
    /// </summary>
    public static class LantavoMillimeterExtensions
    {
        private const double MillimeterPerInch = 25.4;

        /// <summary>
        /// Converts a length in millimetres into pixels at a resolution, rounded to whole pixels.
        /// </summary>
        /// <param name="millimeter">The length in millimetres.</param>
        /// <param name="dpi">The resolution in dots per inch.</param>
        public static long FromMillimeterToPixel(this double millimeter, double dpi)
        {
            return (long)Math.Round(millimeter / MillimeterPerInch * dpi, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Gives the resolution at which a length in millimetres takes the given number of pixels.
        /// </summary>
        /// <param name="millimeter">The length in millimetres.</param>
        /// <param name="pixel">The number of pixels.</param>
        public static double FromMillimeterToDpi(this double millimeter, long pixel)
        {
            return pixel / (millimeter / MillimeterPerInch);
        }

        /// <summary>
        /// Converts a length in pixels at a resolution into millimetres.
        /// </summary>
        /// <param name="pixel">The length in pixels.</param>
        /// <param name="dpi">The resolution in dots per inch.</param>
        public static double FromPixelToMillimeter(this long pixel, double dpi)
        {
            return pixel / dpi * MillimeterPerInch;
        }

        /// <summary>
        /// Converts a position into pixels at a resolution.
        /// </summary>
        /// <param name="position">The position in millimetres.</param>
        /// <param name="resolution">The resolution.</param>
        public static LantavoPixelPosition ToPixelPosition(this LantavoMillimeterPosition position, LantavoResolution resolution)
        {
            return new LantavoPixelPosition(position.Left.FromMillimeterToPixel(resolution.HorizontalDpi), position.Top.FromMillimeterToPixel(resolution.VerticalDpi));
        }

        /// <summary>
        /// Converts a size into pixels at a resolution.
        /// </summary>
        /// <param name="size">The size in millimetres.</param>
        /// <param name="resolution">The resolution.</param>
        public static LantavoPixelSize ToPixelSize(this LantavoMillimeterSize size, LantavoResolution resolution)
        {
            return new LantavoPixelSize(size.Width.FromMillimeterToPixel(resolution.HorizontalDpi), size.Height.FromMillimeterToPixel(resolution.VerticalDpi));
        }

        /// <summary>
        /// Converts a rectangle into pixels at a resolution.
        /// </summary>
        /// <param name="rectangle">The rectangle in millimetres.</param>
        /// <param name="resolution">The resolution.</param>
        public static LantavoPixelRectangle ToPixelRectangle(this LantavoMillimeterRectangle rectangle, LantavoResolution resolution)
        {
            return new LantavoPixelRectangle
            {
                Position = rectangle.Position.ToPixelPosition(resolution),
                Size = rectangle.Size.ToPixelSize(resolution)
            };
        }

        /// <summary>
        /// Converts a border into pixels at a resolution.
        /// </summary>
        /// <param name="border">The border in millimetres.</param>
        /// <param name="resolution">The resolution.</param>
        public static LantavoPixelBorder ToPixelBorder(this LantavoMillimeterBorder border, LantavoResolution resolution)
        {
            return new LantavoPixelBorder(
                border.Left.FromMillimeterToPixel(resolution.HorizontalDpi),
                border.Top.FromMillimeterToPixel(resolution.VerticalDpi),
                border.Right.FromMillimeterToPixel(resolution.HorizontalDpi),
                border.Bottom.FromMillimeterToPixel(resolution.VerticalDpi));
        }

        /// <summary>
        /// Finds the part of an area that a panel of the rotated area shows: the panel is given in the
        /// coordinates of the area after its (clockwise) rotation, the result in the coordinates of the
        /// area before it, relative to the area's top left corner.
        /// </summary>
        /// <param name="panel">The panel, in the coordinates of the rotated area.</param>
        /// <param name="area">The area before the rotation (only its size counts).</param>
        /// <param name="rotation">The rotation of the area.</param>
        public static LantavoMillimeterRectangle RotatePanelRectangle(this LantavoMillimeterRectangle panel, LantavoMillimeterRectangle area, LantavoRotation rotation)
        {
            double width = area.Size.Width;
            double height = area.Size.Height;
            double left = panel.Position.Left;
            double top = panel.Position.Top;
            double panelWidth = panel.Size.Width;
            double panelHeight = panel.Size.Height;

            switch (rotation)
            {
                case LantavoRotation.Right90:
                    return new LantavoMillimeterRectangle(top, height - (left + panelWidth), panelHeight, panelWidth);
                case LantavoRotation.Full180:
                    return new LantavoMillimeterRectangle(width - (left + panelWidth), height - (top + panelHeight), panelWidth, panelHeight);
                case LantavoRotation.Left270:
                    return new LantavoMillimeterRectangle(width - (top + panelHeight), left, panelHeight, panelWidth);
                default:
                    return new LantavoMillimeterRectangle(panel);
            }
        }
    }
}
