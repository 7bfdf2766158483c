namespace De.Lantavo.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Replaces the placeholders of a text with their values. A placeholder stands in the text as its name in square
    /// brackets (<c>[Current date]</c>); the values are worked out when a text is expanded. This base fills the
    /// placeholders every expander knows (date, time, printer); subclasses add their own.
    /// </summary>
    public abstract class LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBasePlaceholderExpander"/> class.
        /// </summary>
        /// <param name="hostPrinter">The printer the values are taken from; may be null.</param>
        /// <param name="networkSetting">The server's network setting.</param>
        /// <param name="jobData">The job the text belongs to; may be null.</param>
        /// <param name="scanCounter">The server's scan counter.</param>
        /// <param name="currentCulture">The culture dates, numbers and texts are written in.</param>
        protected LantavoBasePlaceholderExpander(LantavoInstalledPrinter hostPrinter, LantavoNetworkSetting networkSetting, ILantavoBasicJobData jobData, LantavoScanCounter scanCounter, CultureInfo currentCulture)
        {
            Printer = hostPrinter;
            NetworkSetting = networkSetting;
            JobData = jobData;
            ScanCounter = scanCounter;
            CurrentCulture = currentCulture ?? CultureInfo.CurrentCulture;
        }

        /// <summary>Gets the printer the values are taken from; null when there is none.</summary>
        protected LantavoInstalledPrinter Printer { get; }

        /// <summary>Gets the server's network setting.</summary>
        protected LantavoNetworkSetting NetworkSetting { get; }

        /// <summary>Gets the job the text belongs to; null when there is none.</summary>
        protected ILantavoBasicJobData JobData { get; }

        /// <summary>Gets the server's scan counter.</summary>
        protected LantavoScanCounter ScanCounter { get; }

        /// <summary>Gets the culture dates, numbers and texts are written in.</summary>
        protected CultureInfo CurrentCulture { get; }

        /// <summary>Gets the values of the placeholders by name, filled by <see cref="FillPlaceholderExpansion"/>.</summary>
        protected Dictionary<string, string> ExpandedPlaceholders { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Replaces every placeholder of the text with its value; names without a value stay as they are.
        /// </summary>
        /// <param name="text">The text; null gives an empty text.</param>
        /// <returns>The expanded text.</returns>
        public string ExpandText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            ExpandedPlaceholders.Clear();
            FillPlaceholderExpansion(DateTime.Now);
            foreach (KeyValuePair<string, string> placeholder in ExpandedPlaceholders)
            {
                text = text.Replace("[" + placeholder.Key + "]", placeholder.Value ?? string.Empty);
            }

            return text;
        }

        /// <summary>
        /// Fills <see cref="ExpandedPlaceholders"/> with the values at the given time.
        /// </summary>
        /// <param name="dateTimeNow">The time the text is expanded at.</param>
        protected virtual void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CurrentDate_Name] = dateTimeNow.ToString("d", CurrentCulture);
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_CurrentTime_Name] = dateTimeNow.ToString("t", CurrentCulture);
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterName_Name] = Printer?.DisplayName ?? string.Empty;
            ExpandedPlaceholders[LantavoCommonResource.CommonPlaceholder_PrinterSerialNumber_Name] = Printer?.PrinterStateInfo?.ProductInfo?.SerialNumber ?? string.Empty;
        }
    }
}
