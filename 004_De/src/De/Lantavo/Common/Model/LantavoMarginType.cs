namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Which margin of the printer is meant.
    /// </summary>
    public enum LantavoMarginType
    {
        /// <summary>The margin the printer cannot print on.</summary>
        Printable = 0,

        /// <summary>The plain margin.</summary>
        PlainMargin = 1,

        /// <summary>The larger of the margins.</summary>
        Maximum = 2,
    }
}
