namespace De.Lantavo.Server
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Gives the hot folder presets.
    /// </summary>
    public interface ILantavoHotFolderPresetProvider : ILantavoListEntryProvider<LantavoHotFolderPreset>
    {
    }
}
