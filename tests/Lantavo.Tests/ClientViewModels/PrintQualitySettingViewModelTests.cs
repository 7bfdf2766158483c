/*
 * Tests LantavoPrintQualitySettingViewModel with ClientJobs.FilterChains, which answers each
 * histogram request synchronously with the histogram the test set. The view model is fed through
 * SelectedItemsHolder2: the selected pages or area load their print quality settings into the RGB,
 * gray, black and Lab child view models, which the tests wait on through PreviewAvailable. The
 * tests then check three ways back into the job: an edit copied into every selected area, a picked
 * colour written into the current area, and an apply-to-all command that copies colour management
 * and recalculates adaptive points per area. Each of them sends update messages that ClientJobs
 * counts.
 */
namespace Lantavo.Tests.ClientViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Client.RichClient.ViewModels;
    using De.Lantavo.Client.XamlTools.ViewModelHelpers;
    using De.Lantavo.Common.Model;
    using Xunit;

    [Collection(ClientJobs.Collection)]
    public class PrintQualitySettingViewModelTests
    {
        [Fact]
        public void TheSelectionIsCopiedIntoTheChildViewModelsWithoutFeedbackAndAnEditGoesBackToEveryArea()
        {
            using (var jobs = new ClientJobs(601))
            {
                // The 20 expected below for the current area's black point comes from this
                // histogram.
                var filterChains = new ClientJobs.FilterChains { Histogram = ClientJobs.Rgb(30, 20, 40) };
                var vm = new LantavoPrintQualitySettingViewModel(new ClientJobs.Profiles(), new LantavoProviders(), filterChains, new ClientJobs.Features());
                var job = ClientJobs.Job(601, a => a.PrintQualitySetting.ColorManagementColorSpace = LantavoColorManagementColorSpace.Icc, a => a.PrintQualitySetting.ColorManagementColorSpace = LantavoColorManagementColorSpace.Icc);
                foreach (var area in job.AllJobAreas())
                {
                    // Colorized white points in both areas are what make
                    // RgbWhiteValueColorfullness true after loading.
                    area.PrintQualitySetting.FilterChainRgb.BlackWhitePoint.WhitePoint.IsColorized = true;
                }

                var areas = job.AllJobAreas().ToList();
                var rgb = vm.FilterRgbPresetAdministrationViewModel;
                // The pages, not the areas, are selected; the assertions below show the first
                // page's area is the one that receives calculated values.
                vm.SelectedItemsHolder2.SelectedItems = new List<object> { areas[0].JobPage, areas[1].JobPage };
                // Loading does not finish within this call, so the test polls PreviewAvailable for
                // up to five seconds.
                Assert.True(SpinWait.SpinUntil(() => rgb.PreviewAvailable, 5000), "loaded");
                Assert.Equal(LantavoColorManagementColorSpace.Icc, vm.ColorManagementColorSpace);
                Assert.True(rgb.RgbWhiteValueColorfullness);
                // Loading raised the children's PropertyChanged, but nothing went back to the job.
                Assert.Empty(jobs.Messages);

                int reloads = 0;
                // An empty property name is the usual signal that all properties changed, which
                // the test takes as the black preset child having reloaded.
                vm.FilterBlackPresetAdministrationViewModel.PropertyChanged += (s, e) => { if (e.PropertyName == string.Empty) Interlocked.Increment(ref reloads); };
                // This single edit is copied into both areas and sends one
                // UnitaryPrintQualityPreset message.
                rgb.RgbBlackIsAdaptive = true;

                // Every area gets the edited chain; the current one its black point from its histogram.
                Assert.All(areas, a => Assert.True(a.PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.IsAdaptive));
                Assert.Equal(20, areas[0].PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0);
                // The second area is marked adaptive, but its value stays -1, as it was not
                // calculated.
                Assert.Equal(-1, areas[1].PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0);

                // The message reloads the children from the job, which sends nothing again.
                Assert.True(SpinWait.SpinUntil(() => reloads > 0, 5000), "reloaded");
                // Still exactly one message, so reloading the children after it sent none.
                var message = Assert.Single(jobs.Messages);
                Assert.Equal(LantavoJobChangeCategory.UnitaryPrintQualityPreset, message.UpdateCategory);
                vm.Cleanup();
            }
        }

        [Fact]
        public void APickedColourIsWrittenIntoTheCurrentArea()
        {
            using (var jobs = new ClientJobs(611))
            {
                // All channels sit at 200, so any picked value reads 200.
                var filterChains = new ClientJobs.FilterChains { Histogram = ClientJobs.Rgb(200, 200, 200) };
                var vm = new LantavoPrintQualitySettingViewModel(new ClientJobs.Profiles(), new LantavoProviders(), filterChains, new ClientJobs.Features());
                var area = ClientJobs.Job(611, a => { }).AllJobAreas().Single();
                var gray = vm.FilterGrayPresetAdministrationViewModel;
                vm.SelectedItemsHolder2.SelectedItems = new List<object> { area };
                Assert.True(SpinWait.SpinUntil(() => gray.PreviewAvailable, 5000), "selected");
                // With nothing selected there is no preview to pick from.
                vm.SelectedItemsHolder2.SelectedItems = new List<object>();
                Assert.True(SpinWait.SpinUntil(() => !gray.PreviewAvailable, 5000), "deselected");
                vm.SelectedItemsHolder2.SelectedItems = new List<object> { area };
                Assert.True(SpinWait.SpinUntil(() => gray.PreviewAvailable, 5000), "selected again");

                var rectangle = new LantavoMillimeterRectangle(10, 10, 5, 5);
                gray.CurrentColorPickerMode = LantavoColorPickerMode.White;
                // FilterChains records the rectangle and answers at once, so the value is already
                // in the area when PickColor returns.
                gray.PickColor(rectangle);
                Assert.Same(rectangle, filterChains.Rectangle);
                Assert.Equal(200, area.PrintQualitySetting.FilterChainGray.BlackWhitePoint.WhitePoint.Value.Value0);
                // The first message limits the update to unlocked areas only.
                Assert.Equal(LantavoJobChangeRange.UnlockedOnly, jobs.Messages.First().UpdateRange);

                // A Lab colour exchange takes the picked colour (L 0..255 as 0..100, a and b shifted by 128).
                var lab = new LantavoHistogramLab();
                // Level 255 of 255 gives L 100, 148 - 128 gives a = 20 and 108 - 128 gives b =
                // -20, the source colour expected below.
                lab.LChannel.HistogramData[255] = 4;
                lab.AChannel.HistogramData[148] = 4;
                lab.BChannel.HistogramData[108] = 4;
                filterChains.Histogram = lab;
                vm.FilterLabPresetAdministrationViewModel.CurrentColorPickerMode = LantavoColorPickerMode.ColorExchange;
                vm.FilterLabPresetAdministrationViewModel.PickColor(rectangle);
                var exchange = area.PrintQualitySetting.FilterChainLab.ColorExchange;
                Assert.True(exchange.Active);
                var source = Assert.Single(exchange.ColorExchanges).SourceColor;
                Assert.True(source.ValueEquals(new LantavoLabColorValue(100, 20, -20), true));

                vm.Cleanup();
            }
        }

        [Fact]
        public void ApplyingToAllCopiesTheFirstAreasColourManagementAndRecalculatesAdaptivePointsPerArea()
        {
            using (var jobs = new ClientJobs(621))
            {
                var filterChains = new ClientJobs.FilterChains { Histogram = ClientJobs.Rgb(12, 14, 16) };
                var vm = new LantavoPrintQualitySettingViewModel(new ClientJobs.Profiles(), new LantavoProviders(), filterChains, new ClientJobs.Features());
                // First area: ICC with Saturation intent; second: colour with an adaptive RGB
                // black point; third: gray with an adaptive RGB black point.
                var job = ClientJobs.Job(621,
                    a => { a.PrintQualitySetting.ColorManagementColorSpace = LantavoColorManagementColorSpace.Icc; a.PrintQualitySetting.IccSetting.RenderingIntent = LantavoRenderingIntent.Saturation; },
                    a => { a.PrintQualitySetting.ColorMode = LantavoColorMode.Color; a.PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.IsAdaptive = true; },
                    a => { a.PrintQualitySetting.ColorMode = LantavoColorMode.Gray; a.PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.IsAdaptive = true; });
                var areas = job.AllJobAreas().ToList();
                // Only the first page is selected, so its area is the source copied to all three.
                vm.SelectedItemsHolder2.SelectedItems = new List<object> { areas[0].JobPage };

                // The asserts follow without waiting, as the filter chain manager here answers
                // each calculation synchronously.
                vm.ApplyCurrentColorSettingsToAllCommand.Execute(null);

                Assert.All(areas, a => Assert.Equal(LantavoColorManagementColorSpace.Icc, a.PrintQualitySetting.ColorManagementColorSpace));
                Assert.Equal(LantavoRenderingIntent.Saturation, areas[2].PrintQualitySetting.IccSetting.RenderingIntent);
                // Only a colour area's adaptive RGB point is calculated from its own histogram.
                Assert.Equal(12, areas[1].PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0);
                // The gray area keeps -1 although its RGB black point is adaptive.
                Assert.Equal(-1, areas[2].PrintQualitySetting.FilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0);
                // Only the presence of an All-range UnitaryPrintQualityPreset message is checked,
                // not how many messages were sent.
                Assert.Contains(jobs.Messages, m => m.UpdateCategory == LantavoJobChangeCategory.UnitaryPrintQualityPreset && m.UpdateRange == LantavoJobChangeRange.All);
                vm.Cleanup();
            }
        }
    }
}
