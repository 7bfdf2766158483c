namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// What a colour picked from the preview sets.
    /// </summary>
    public enum LantavoColorPickerMode
    {
        /// <summary>The black point.</summary>
        Black,

        /// <summary>The white point.</summary>
        White,

        /// <summary>A colour that is to print grey.</summary>
        GrayReference,

        /// <summary>A colour to be replaced.</summary>
        ColorExchange,
    }
}
