namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The panelling that several job areas share; what the areas do not agree on is null.
    /// </summary>
    public class LantavoUnitaryPanelSetting
    {
        /// <summary>
        /// How the areas are split across the media.
        /// </summary>
        public LantavoPanelMode? HorizontalPanelMode { get; set; }
    }
}
