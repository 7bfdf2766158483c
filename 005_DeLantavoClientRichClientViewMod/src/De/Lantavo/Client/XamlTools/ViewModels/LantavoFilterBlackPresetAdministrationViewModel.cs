namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Edits the black and white filter chain of a print quality.
    /// </summary>
    public class LantavoFilterBlackPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
    }
}
