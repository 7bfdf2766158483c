namespace De.Lantavo.Common
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Creates the black and white shade patterns that stand in for grey or transparency in black and white printing.
    /// </summary>
    public class LantavoPrintPatternGenerator
    {
        private const int PatternSize = 8;

        // The 8 x 8 ordered dither (Bayer) matrix: a pixel is black when its threshold lies below the coverage.
        private static readonly int[,] Thresholds =
        {
            { 0, 32, 8, 40, 2, 34, 10, 42 },
            { 48, 16, 56, 24, 50, 18, 58, 26 },
            { 12, 44, 4, 36, 14, 46, 6, 38 },
            { 60, 28, 52, 20, 62, 30, 54, 22 },
            { 3, 35, 11, 43, 1, 33, 9, 41 },
            { 51, 19, 59, 27, 49, 17, 57, 25 },
            { 15, 47, 7, 39, 13, 45, 5, 37 },
            { 63, 31, 55, 23, 61, 29, 53, 21 },
        };

        /// <summary>
        /// Creates an 8 x 8 pixel black and white pattern that covers a share of its pixels, as 16 hexadecimal
        /// digits: one byte per row, the leftmost pixel in the highest bit, a set bit for a black pixel.
        /// </summary>
        /// <param name="coverage">The share of black pixels, from 0 (white) to 1 (black).</param>
        public string GetPrintBWPatternAsString(double coverage)
        {
            int blackPixels = (int)Math.Round(Math.Max(0d, Math.Min(1d, coverage)) * PatternSize * PatternSize);
            var pattern = new StringBuilder(PatternSize * 2);
            for (int row = 0; row < PatternSize; row++)
            {
                int rowBits = 0;
                for (int column = 0; column < PatternSize; column++)
                {
                    if (Thresholds[row, column] < blackPixels)
                    {
                        rowBits |= 0x80 >> column;
                    }
                }

                pattern.Append(rowBits.ToString("X2", CultureInfo.InvariantCulture));
            }

            return pattern.ToString();
        }
    }
}
