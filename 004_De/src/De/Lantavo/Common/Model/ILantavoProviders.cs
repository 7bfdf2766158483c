namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The slots through which the managers offer what the model objects look up (page sizes,
    /// targets, users, the workflow setting); each manager fills its slot when it starts.
    /// </summary>
    public interface ILantavoProviders
    {
        /// <summary>Gets or sets the page size provider.</summary>
        ILantavoPageSizeProvider PageSizeProvider { get; set; }

        /// <summary>Gets or sets the target provider.</summary>
        ILantavoTargetProvider TargetProvider { get; set; }

        /// <summary>Gets or sets the user accounting provider.</summary>
        ILantavoUserAccountingProvider UserAccountingProvider { get; set; }

        /// <summary>Gets or sets the workflow setting provider.</summary>
        ILantavoWorkflowSettingsProvider WorkflowSettingProvider { get; set; }
    }
}
