namespace De.Lantavo.Server
{
    using System.Collections.ObjectModel;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Manages the stamp presets and offers the placeholders a stamp text can hold.
    /// </summary>
    public interface ILantavoStampPresetManager : ILantavoPresetManager<LantavoStampPreset>, ILantavoStampPresetProvider
    {
        /// <summary>
        /// Gets the placeholders a stamp text can hold.
        /// </summary>
        ReadOnlyCollection<LantavoPlaceholder> Placeholders { get; }
    }
}
