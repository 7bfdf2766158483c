namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Gives the current workflow setting of the server.
    /// </summary>
    public interface ILantavoWorkflowSettingsProvider
    {
        /// <summary>
        /// Gets the workflow setting; null until the settings are loaded.
        /// </summary>
        LantavoWorkflowSetting WorkflowSetting { get; }
    }
}
