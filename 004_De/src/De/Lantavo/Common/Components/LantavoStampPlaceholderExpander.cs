namespace De.Lantavo.Common.Components
{
    using System;
    using System.Globalization;

    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Expands the placeholders of a stamp text for one page: besides those every expander knows, the
    /// page number, the number of the page in its file and the file name.
    /// </summary>
    public class LantavoStampPlaceholderExpander : LantavoBasePlaceholderExpander
    {
        private readonly LantavoJobPage _jobPage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoStampPlaceholderExpander"/> class for a page without job data.
        /// </summary>
        /// <param name="hostPrinter">The printer the values are taken from; may be null.</param>
        /// <param name="networkSetting">The server's network setting.</param>
        /// <param name="jobPage">The page the stamp is put on.</param>
        /// <param name="scanCounter">The server's scan counter.</param>
        /// <param name="currentCulture">The culture dates and numbers are written in.</param>
        public LantavoStampPlaceholderExpander(LantavoInstalledPrinter hostPrinter, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage, LantavoScanCounter scanCounter, CultureInfo currentCulture)
            : this(hostPrinter, networkSetting, jobPage, null, scanCounter, currentCulture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoStampPlaceholderExpander"/> class.
        /// </summary>
        /// <param name="hostPrinter">The printer the values are taken from; may be null.</param>
        /// <param name="networkSetting">The server's network setting.</param>
        /// <param name="jobPage">The page the stamp is put on.</param>
        /// <param name="jobData">The job the page belongs to; may be null.</param>
        /// <param name="scanCounter">The server's scan counter.</param>
        /// <param name="currentCulture">The culture dates and numbers are written in.</param>
        public LantavoStampPlaceholderExpander(LantavoInstalledPrinter hostPrinter, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture)
            : base(hostPrinter, networkSetting, jobData, scanCounter, currentCulture)
        {
            _jobPage = jobPage ?? throw new ArgumentNullException(nameof(jobPage));
        }

        /// <inheritdoc />
        protected override void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            base.FillPlaceholderExpansion(dateTimeNow);
            ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_PageNumber_Name] = _jobPage.DisplayNumber.ToString(CurrentCulture);
            ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_SourcePageNumber_Name] = (_jobPage.PageIndex + 1).ToString(CurrentCulture);
            ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_FileName_Name] = _jobPage.JobFile?.DisplayName ?? string.Empty;
        }
    }
}
