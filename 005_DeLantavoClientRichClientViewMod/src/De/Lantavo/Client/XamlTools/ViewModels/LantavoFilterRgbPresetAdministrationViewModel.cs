namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Edits the RGB filter chain of a print quality, with its black and white point.
    /// </summary>
    public class LantavoFilterRgbPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
        private bool _rgbBlackIsAdaptive;
        private bool _rgbWhiteIsAdaptive;
        private bool _rgbBlackValueColorfullness;
        private bool _rgbWhiteValueColorfullness;

        /// <summary>
        /// Whether the black point is calculated from the histogram.
        /// </summary>
        public bool RgbBlackIsAdaptive
        {
            get => _rgbBlackIsAdaptive;
            set => Set(nameof(RgbBlackIsAdaptive), ref _rgbBlackIsAdaptive, value);
        }

        /// <summary>
        /// Whether the white point is calculated from the histogram.
        /// </summary>
        public bool RgbWhiteIsAdaptive
        {
            get => _rgbWhiteIsAdaptive;
            set => Set(nameof(RgbWhiteIsAdaptive), ref _rgbWhiteIsAdaptive, value);
        }

        /// <summary>
        /// Whether the black point keeps its own colour.
        /// </summary>
        public bool RgbBlackValueColorfullness
        {
            get => _rgbBlackValueColorfullness;
            set => Set(nameof(RgbBlackValueColorfullness), ref _rgbBlackValueColorfullness, value);
        }

        /// <summary>
        /// Whether the white point keeps its own colour.
        /// </summary>
        public bool RgbWhiteValueColorfullness
        {
            get => _rgbWhiteValueColorfullness;
            set => Set(nameof(RgbWhiteValueColorfullness), ref _rgbWhiteValueColorfullness, value);
        }

        /// <inheritdoc/>
        public override void CopyDataFromItemToViewModel(LantavoFilterChain item)
        {
            base.CopyDataFromItemToViewModel(item);
            RgbBlackIsAdaptive = item.BlackWhitePoint.BlackPoint.IsAdaptive;
            RgbWhiteIsAdaptive = item.BlackWhitePoint.WhitePoint.IsAdaptive;
            RgbBlackValueColorfullness = item.BlackWhitePoint.BlackPoint.IsColorized;
            RgbWhiteValueColorfullness = item.BlackWhitePoint.WhitePoint.IsColorized;
        }

        /// <inheritdoc/>
        public override void CopyDataFromViewModelToItem(LantavoFilterChain item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.BlackWhitePoint.BlackPoint.IsAdaptive = RgbBlackIsAdaptive;
            item.BlackWhitePoint.WhitePoint.IsAdaptive = RgbWhiteIsAdaptive;
            item.BlackWhitePoint.BlackPoint.IsColorized = RgbBlackValueColorfullness;
            item.BlackWhitePoint.WhitePoint.IsColorized = RgbWhiteValueColorfullness;
        }
    }
}
