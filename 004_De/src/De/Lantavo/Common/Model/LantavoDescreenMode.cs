namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How the sharpen and smooth filter treats the colour channels.
    /// </summary>
    public enum LantavoDescreenMode
    {
        /// <summary>
        /// The engine's default.
        /// </summary>
        Default,

        /// <summary>
        /// Steered by luminosity.
        /// </summary>
        LSteered,

        /// <summary>
        /// Luminosity only.
        /// </summary>
        LOnly,

        /// <summary>
        /// Mixed.
        /// </summary>
        Mixed,

        /// <summary>
        /// Snap to grey.
        /// </summary>
        SnapToGrey,

        /// <summary>
        /// RGB, steered by luminosity.
        /// </summary>
        RgbLSteered,

        /// <summary>
        /// RGB, luminosity only.
        /// </summary>
        RgbLOnly,

        /// <summary>
        /// RGB, mixed.
        /// </summary>
        RgbMixed,

        /// <summary>
        /// RGB, snap to grey.
        /// </summary>
        RgbSnapToGrey,

        /// <summary>
        /// Lab, steered by luminosity.
        /// </summary>
        LabLSteered,

        /// <summary>
        /// Lab, luminosity only.
        /// </summary>
        LabLOnly,

        /// <summary>
        /// Lab, mixed.
        /// </summary>
        LabMixed,

        /// <summary>
        /// Lab, snap to grey.
        /// </summary>
        LabSnapToGrey,
    }
}
