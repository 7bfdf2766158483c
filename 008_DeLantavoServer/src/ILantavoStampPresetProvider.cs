namespace De.Lantavo.Server
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Gives the stamp presets and the full path of their images.
    /// </summary>
    public interface ILantavoStampPresetProvider : ILantavoListEntryProvider<LantavoStampPreset>
    {
        /// <summary>
        /// Resolves the path of a stamp image given relative to the image folder.
        /// </summary>
        /// <param name="imageSubpathName">The image path as the stamp setting holds it.</param>
        string ResolveImagePath(string imageSubpathName);
    }
}
