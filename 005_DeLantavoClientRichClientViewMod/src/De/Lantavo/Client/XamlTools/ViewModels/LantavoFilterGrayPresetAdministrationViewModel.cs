namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Edits the grey filter chain of a print quality, with its black and white point.
    /// </summary>
    public class LantavoFilterGrayPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
        private bool _grayBlackIsAdaptive;
        private bool _grayWhiteIsAdaptive;

        /// <summary>
        /// Whether the black point is calculated from the histogram.
        /// </summary>
        public bool GrayBlackIsAdaptive
        {
            get => _grayBlackIsAdaptive;
            set => Set(nameof(GrayBlackIsAdaptive), ref _grayBlackIsAdaptive, value);
        }

        /// <summary>
        /// Whether the white point is calculated from the histogram.
        /// </summary>
        public bool GrayWhiteIsAdaptive
        {
            get => _grayWhiteIsAdaptive;
            set => Set(nameof(GrayWhiteIsAdaptive), ref _grayWhiteIsAdaptive, value);
        }

        /// <inheritdoc/>
        public override void CopyDataFromItemToViewModel(LantavoFilterChain item)
        {
            base.CopyDataFromItemToViewModel(item);
            GrayBlackIsAdaptive = item.BlackWhitePoint.BlackPoint.IsAdaptive;
            GrayWhiteIsAdaptive = item.BlackWhitePoint.WhitePoint.IsAdaptive;
        }

        /// <inheritdoc/>
        public override void CopyDataFromViewModelToItem(LantavoFilterChain item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.BlackWhitePoint.BlackPoint.IsAdaptive = GrayBlackIsAdaptive;
            item.BlackWhitePoint.WhitePoint.IsAdaptive = GrayWhiteIsAdaptive;
        }
    }
}
