namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The icon of a stamp preset.
    /// </summary>
    public enum LantavoStampPresetIconKey
    {
        /// <summary>No stamp.</summary>
        NoStamp = 0,

        /// <summary>A stamp.</summary>
        DefaultStamp = 1,
    }
}
