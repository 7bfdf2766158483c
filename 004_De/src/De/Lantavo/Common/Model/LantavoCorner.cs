namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A corner of a sheet.
    /// </summary>
    public enum LantavoCorner
    {
        /// <summary>Top left.</summary>
        TopLeft = 0,

        /// <summary>Top right.</summary>
        TopRight = 1,

        /// <summary>Bottom left.</summary>
        BottomLeft = 2,

        /// <summary>Bottom right.</summary>
        BottomRight = 3,
    }
}
