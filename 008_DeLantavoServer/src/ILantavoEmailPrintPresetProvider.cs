namespace De.Lantavo.Server
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Gives the e-mail print presets.
    /// </summary>
    public interface ILantavoEmailPrintPresetProvider : ILantavoListEntryProvider<LantavoEmailPrintPreset>
    {
    }
}
