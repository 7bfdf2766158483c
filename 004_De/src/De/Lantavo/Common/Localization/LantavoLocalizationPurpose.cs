namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// What a localized text of an enum value is for.
    /// </summary>
    public enum LantavoLocalizationPurpose
    {
        /// <summary>The text shown for the value.</summary>
        Text,
    }
}
