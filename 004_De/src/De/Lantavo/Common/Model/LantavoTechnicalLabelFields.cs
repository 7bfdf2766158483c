namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The fields of the technical label; flags, so that any choice of fields can be made.
    /// </summary>
    [System.Flags]
    public enum LantavoTechnicalLabelFields
    {
        /// <summary>
        /// No field: no label is printed.
        /// </summary>
        None = 0,

        /// <summary>
        /// The job number.
        /// </summary>
        JobNumber = 1,

        /// <summary>
        /// The owner of the job.
        /// </summary>
        JobOwner = 2,

        /// <summary>
        /// The title of the job.
        /// </summary>
        JobTitle = 4,

        /// <summary>
        /// The name of the file.
        /// </summary>
        FileName = 8,

        /// <summary>
        /// Page, set and copy number.
        /// </summary>
        PageSetCopyNumber = 16,

        /// <summary>
        /// The accounting fields.
        /// </summary>
        Accounting = 32,

        /// <summary>
        /// The name of the program.
        /// </summary>
        ProgramName = 64,

        /// <summary>
        /// The version of the program.
        /// </summary>
        ProgramVersion = 128,

        /// <summary>
        /// The printer, medium and print mode.
        /// </summary>
        Printer = 256,

        /// <summary>
        /// The output resolution.
        /// </summary>
        OutputDpi = 512,

        /// <summary>
        /// The resolution of the source.
        /// </summary>
        SourceDpi = 1024,

        /// <summary>
        /// The colour management.
        /// </summary>
        ColorManagement = 2048,

        /// <summary>
        /// The file specific presets.
        /// </summary>
        FileSpecificPreset = 4096,

        /// <summary>
        /// The filters.
        /// </summary>
        Filter = 8192,

        /// <summary>
        /// The scale.
        /// </summary>
        Scale = 16384,

        /// <summary>
        /// All fields.
        /// </summary>
        All = 32767,
    }
}
