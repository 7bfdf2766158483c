namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The one set of provider slots the server shares between its managers and its model objects.
    /// </summary>
    public class LantavoProviders : ILantavoProviders
    {
        /// <inheritdoc />
        public ILantavoPageSizeProvider PageSizeProvider { get; set; }

        /// <inheritdoc />
        public ILantavoTargetProvider TargetProvider { get; set; }

        /// <inheritdoc />
        public ILantavoUserAccountingProvider UserAccountingProvider { get; set; }

        /// <inheritdoc />
        public ILantavoWorkflowSettingsProvider WorkflowSettingProvider { get; set; }
    }
}
