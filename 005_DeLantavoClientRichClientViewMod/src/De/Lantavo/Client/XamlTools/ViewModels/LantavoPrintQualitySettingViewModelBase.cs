namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;
    using System.Linq;

    using De.Lantavo.Client.XamlTools.ViewModelHelpers;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view model of the print quality of the selected job areas: the selection and
    /// the print quality preset the selection is printed with.
    /// </summary>
    public abstract class LantavoPrintQualitySettingViewModelBase : ViewModelBase
    {
        private LantavoPrintQualityPreset _selectedPrintQualityPreset;

        /// <summary>
        /// Creates the view model with nothing selected.
        /// </summary>
        /// <param name="providers">The providers of the client.</param>
        protected LantavoPrintQualitySettingViewModelBase(ILantavoProviders providers)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            SelectedItemsHolder2 = new LantavoJobSelectedItemsHolder2();
        }

        /// <summary>
        /// The selected items of the job list.
        /// </summary>
        public LantavoJobSelectedItemsHolder2 SelectedItemsHolder2 { get; }

        /// <summary>
        /// The print quality preset the selection is printed with; null for a setting of its own.
        /// </summary>
        public LantavoPrintQualityPreset SelectedPrintQualityPreset
        {
            get => _selectedPrintQualityPreset;
            set => Set(nameof(SelectedPrintQualityPreset), ref _selectedPrintQualityPreset, value);
        }

        /// <summary>
        /// After the selection's print quality was changed: a selected preset the current area no
        /// longer prints as is let go.
        /// </summary>
        protected void UpdateCurrentPrintQualityPreset()
        {
            var jobArea = GetCurrentJobAreaFromSelection();
            var preset = SelectedPrintQualityPreset;
            if (preset != null && (jobArea == null || !preset.IsFitting(jobArea.PrintQualitySetting, jobArea.PrintModeIdentifier.TagId)))
            {
                SelectedPrintQualityPreset = null;
            }
        }

        /// <summary>
        /// The first job area of the selection; null with none selected.
        /// </summary>
        protected LantavoJobArea GetCurrentJobAreaFromSelection()
        {
            return SelectedItemsHolder2.SelectedJobAreas.FirstOrDefault();
        }
    }
}
