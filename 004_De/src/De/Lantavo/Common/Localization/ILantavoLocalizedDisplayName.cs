namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// An object whose display name comes from a localized text.
    /// </summary>
    public interface ILantavoLocalizedDisplayName
    {
        /// <summary>Gets or sets the key of the localized text.</summary>
        string LocalizationKey { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        string DisplayName { get; set; }
    }
}
