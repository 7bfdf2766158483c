namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// What of a job changed, as the view models tell each other.
    /// </summary>
    public enum LantavoJobChangeCategory
    {
        /// <summary>A setting of a job area.</summary>
        JobAreaSetting,

        /// <summary>A setting of a job page.</summary>
        PageSetting,

        /// <summary>The nesting of the job.</summary>
        NestingControlParameter,

        /// <summary>The print quality (colour management and filters) of the selected areas.</summary>
        UnitaryPrintQualityPreset,
    }
}
