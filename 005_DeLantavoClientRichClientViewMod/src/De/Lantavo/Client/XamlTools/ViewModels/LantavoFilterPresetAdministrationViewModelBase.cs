namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;

    using De.Lantavo.Client.XamlTools.ViewModelHelpers;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view models that edit one filter chain of a print quality: they are filled
    /// from a chain and write back into a chain, and they pass on colours picked from the preview.
    /// </summary>
    public abstract class LantavoFilterPresetAdministrationViewModelBase : ViewModelBase
    {
        private LantavoFilterChain _filterChain = new LantavoFilterChain();
        private bool _previewAvailable;
        private LantavoColorPickerMode? _currentColorPickerMode;

        /// <summary>
        /// Raised when a colour was picked from the preview in a colour picker mode.
        /// </summary>
        public event EventHandler<LantavoColorPickerEventArgs> ColorPickerRequested;

        /// <summary>
        /// Whether a preview to pick colours from is shown.
        /// </summary>
        public bool PreviewAvailable
        {
            get => _previewAvailable;
            set => Set(nameof(PreviewAvailable), ref _previewAvailable, value);
        }

        /// <summary>
        /// What a colour picked from the preview sets; null while no colour is being picked.
        /// </summary>
        public LantavoColorPickerMode? CurrentColorPickerMode
        {
            get => _currentColorPickerMode;
            set => Set(nameof(CurrentColorPickerMode), ref _currentColorPickerMode, value);
        }

        /// <summary>
        /// Fills the view model from a filter chain.
        /// </summary>
        /// <param name="item">The filter chain.</param>
        public virtual void CopyDataFromItemToViewModel(LantavoFilterChain item)
        {
            _filterChain = item.DeepClone();
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Writes the view model into a filter chain.
        /// </summary>
        /// <param name="item">The filter chain.</param>
        public virtual void CopyDataFromViewModelToItem(LantavoFilterChain item)
        {
            var filterChain = _filterChain.DeepClone();
            item.BlackWhitePoint = filterChain.BlackWhitePoint;
            item.GreyCorrection = filterChain.GreyCorrection;
            item.GammaAdjust = filterChain.GammaAdjust;
            item.SnapGrey = filterChain.SnapGrey;
            item.SharpSmooth = filterChain.SharpSmooth;
            item.ColorExchange = filterChain.ColorExchange;
            item.AutoThreshold = filterChain.AutoThreshold;
            item.SnapBlackWhite = filterChain.SnapBlackWhite;
            item.ModifyMonochrome = filterChain.ModifyMonochrome;
        }

        /// <summary>
        /// A rectangle was picked from the preview: in a colour picker mode, passes it on and ends
        /// the picking.
        /// </summary>
        /// <param name="rectangle">The picked rectangle of the area.</param>
        public void PickColor(LantavoMillimeterRectangle rectangle)
        {
            var mode = CurrentColorPickerMode;
            if (mode.HasValue && PreviewAvailable)
            {
                CurrentColorPickerMode = null;
                ColorPickerRequested?.Invoke(this, new LantavoColorPickerEventArgs(mode.Value, rectangle));
            }
        }
    }
}
