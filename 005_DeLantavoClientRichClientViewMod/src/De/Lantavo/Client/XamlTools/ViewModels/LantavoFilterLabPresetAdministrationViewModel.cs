namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Edits the Lab filter chain (colour exchange) of a print quality.
    /// </summary>
    public class LantavoFilterLabPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
    }
}
