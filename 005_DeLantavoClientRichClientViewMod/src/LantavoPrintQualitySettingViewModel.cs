/*
 * Keeps the print quality panel and the selected job areas' print settings in sync, in both
 * directions. When the selection changes or an update message arrives, a background task computes
 * one combined setting for the selected areas. The dispatcher then pushes that setting into the
 * five child view models: ICC colour management, Lab, RGB, Gray and Black. When a child view model
 * raises PropertyChanged, its data is copied into a new ICC setting or filter chain, written to
 * the selected areas, and announced with an update message, which starts the model-to-view cycle
 * again. One flag per channel, switched with Interlocked, stops a copy into a child view model
 * from writing itself straight back to the model.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// View model for the print quality panel; it owns the five child view models and relays their
    /// edits to the job model and back.
    /// </summary>
    [LantavoFeaturePart(new[] { "Activated" })]
    public class LantavoPrintQualitySettingViewModel : LantavoPrintQualitySettingViewModelBase
    {
        // States of the per-channel re-entrancy flags: idle, copying model data into a child view
        // model, or copying child view model data into the model. For example, while Lab data is
        // copied in (flag 1), the Lab PropertyChanged handler's CompareExchange(2, 0) fails, so
        // that handler writes nothing back.
        private const int InterlockedIdle = 0;
        private const int InterlockedToViewModel = 1;
        private const int InterlockedFromViewModel = 2;

        // Queues histogram-based calculations (adaptive black/white point, colour picker) for a
        // job area and calls back with the result.
        private readonly ILantavoFilterChainManager _filterChainManager;

        // Consulted by the save command's can-execute; its FeaturesChanged event re-evaluates that
        // command.
        private readonly ILantavoFeatureManager _featureManager;

        // One flag per channel, so a copy in one channel never blocks another; each holds one of
        // the three Interlocked* states and is passed by ref to the static copy helpers.
        private int _interlockedIcc;
        private int _interlockedLab;
        private int _interlockedRgb;
        private int _interlockedGray;
        private int _interlockedBlack;

        public const string ColorManagementColorSpacePropertyName = nameof(ColorManagementColorSpace);
        private LantavoColorManagementColorSpace _colorManagementColorSpace;

        public static readonly string UnitaryPrintQualitySettingPropertyName = nameof(UnitaryPrintQualitySetting);
        // Combined setting of the selected job areas, replaced by each background recalculation
        // and cleared in Cleanup.
        private LantavoUnitaryPrintQualitySetting _unitaryPrintQualitySetting;

        // Child view model for ICC colour management, built from the injected colour profile
        // provider; its edits reach the model through CopyDataFromViewModelToIccSetting.
        public LantavoColorManagementPresetAdministrationViewModel ColorManagementPresetAdministrationViewModel { get; }

        // Child view models for the four filter chains, one per colour channel; each pairs with a
        // flag field and a PropertyChanged handler below.
        public LantavoFilterLabPresetAdministrationViewModel FilterLabPresetAdministrationViewModel { get; }

        public LantavoFilterRgbPresetAdministrationViewModel FilterRgbPresetAdministrationViewModel { get; }

        public LantavoFilterGrayPresetAdministrationViewModel FilterGrayPresetAdministrationViewModel { get; }

        public LantavoFilterBlackPresetAdministrationViewModel FilterBlackPresetAdministrationViewModel { get; }

        public LantavoColorManagementColorSpace ColorManagementColorSpace
        {
            get => _colorManagementColorSpace;
            set
            {
                // Raising only on a real change keeps This_PropertyChanged from rewriting the
                // unitary setting when a recalculation delivers the same colour space.
                if (_colorManagementColorSpace != value)
                {
                    _colorManagementColorSpace = value;
                    RaisePropertyChanged(ColorManagementColorSpacePropertyName);
                }
            }
        }

        public LantavoUnitaryPrintQualitySetting UnitaryPrintQualitySetting
        {
            get => _unitaryPrintQualitySetting;
            set
            {
                // Compared by reference, so a new instance with equal content still raises
                // PropertyChanged and refreshes bindings.
                if (!ReferenceEquals(_unitaryPrintQualitySetting, value))
                {
                    _unitaryPrintQualitySetting = value;
                    RaisePropertyChanged(UnitaryPrintQualitySettingPropertyName);
                }
            }
        }

        // Created lazily by the property below and then reused, so every binding sees the same
        // command instance.
        private RelayCommand<LantavoColorManagementColorSpace> _setColorSpaceCommand;

        // The final false passed to RelayCommand is MvvmLight's keepTargetAlive argument.
        public RelayCommand<LantavoColorManagementColorSpace> SetColorSpaceCommand => _setColorSpaceCommand ?? (_setColorSpaceCommand = new RelayCommand<LantavoColorManagementColorSpace>(value =>
                                                                                                                                                                                   {
                                                                                                                                                                                       try
                                                                                                                                                                                       {
                                                                                                                                                                                           // The new colour space goes to the model first, so
                                                                                                                                                                                           // the recalculation started by the message below
                                                                                                                                                                                           // reads the changed areas.
                                                                                                                                                                                           LantavoJobItemHelperStatic.PropagateColorManagementColorSpace(SelectedItemsHolder2.SelectedJobAreas, value);
                                                                                                                                                                                           // HandleUpdateViewModelJobMessage reacts to this
                                                                                                                                                                                           // category by recomputing the unitary setting on a
                                                                                                                                                                                           // background task.
                                                                                                                                                                                           Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                                                                                                                                           // Setting the property last also raises
                                                                                                                                                                                           // PropertyChanged, and This_PropertyChanged then
                                                                                                                                                                                           // writes the value into the current unitary setting.
                                                                                                                                                                                           ColorManagementColorSpace = value;
                                                                                                                                                                                       }
                                                                                                                                                                                       catch (Exception ex)
                                                                                                                                                                                       {
                                                                                                                                                                                           // Failures are only traced; the command stays usable
                                                                                                                                                                                           // and the view is not told.
                                                                                                                                                                                           LantavoTracer.TraceException(ex);
                                                                                                                                                                                       }
                                                                                                                                                                                   },
                                                                                                                                                                                   false));

        private RelayCommand _applyCurrentColorSettingsToAllCommand;

        // Copies the first selected item's print quality settings to the other job areas of its
        // job; see ExtractAndApplyCurrentColorSettingsToAll.
        public RelayCommand ApplyCurrentColorSettingsToAllCommand => _applyCurrentColorSettingsToAllCommand ?? (_applyCurrentColorSettingsToAllCommand = new RelayCommand(() =>
                                                                                                                                                                              {
                                                                                                                                                                                  try
                                                                                                                                                                                  {
                                                                                                                                                                                      ExtractAndApplyCurrentColorSettingsToAll();
                                                                                                                                                                                  }
                                                                                                                                                                                  catch (Exception ex)
                                                                                                                                                                                  {
                                                                                                                                                                                      LantavoTracer.TraceException(ex);
                                                                                                                                                                                  }
                                                                                                                                                                              },
                                                                                                                                                                              false));

        private RelayCommand _saveCurrentColorSettingsCommand;

        // Saves the first selected page's settings as a new print quality preset. It can run only
        // when the "PresetSetup"/"PresetAdmin" feature is active and no preset is selected.
        public RelayCommand SaveCurrentColorSettingsCommand => _saveCurrentColorSettingsCommand ?? (_saveCurrentColorSettingsCommand = new RelayCommand(() =>
                                                                                                                                                           {
                                                                                                                                                               try
                                                                                                                                                               {
                                                                                                                                                                   var printQualityPreset = ExtractCurrentPrintQualityPreset();
                                                                                                                                                                   // A null preset means the first selected item is not
                                                                                                                                                                   // a page, or the page has no job area; nothing is
                                                                                                                                                                   // saved then.
                                                                                                                                                                   if (printQualityPreset is not null)
                                                                                                                                                                   {
                                                                                                                                                                       // Preset selection is disabled around the add and
                                                                                                                                                                       // enabled after it, so the preset administration
                                                                                                                                                                       // handles the new preset with selection off.
                                                                                                                                                                       Messenger.Default.Send(new LantavoPresetAdministrationMessageObject(typeof(LantavoPrintQualityPreset), LantavoPresetAdministrationAction.PresetSelectionDisabled));
                                                                                                                                                                       Messenger.Default.Send(new LantavoPresetAdministrationAddNewPresetMessageObject(printQualityPreset, typeof(LantavoPrintQualityPreset)));
                                                                                                                                                                       Messenger.Default.Send(new LantavoPresetAdministrationMessageObject(typeof(LantavoPrintQualityPreset), LantavoPresetAdministrationAction.PresetSelectionEnabled));
                                                                                                                                                                   }
                                                                                                                                                               }
                                                                                                                                                               catch (Exception ex)
                                                                                                                                                               {
                                                                                                                                                                   LantavoTracer.TraceException(ex);
                                                                                                                                                               }
                                                                                                                                                           },
                                                                                                                                                           () => _featureManager.FeatureActive("PresetSetup", "PresetAdmin") && SelectedPrintQualityPreset is null,
                                                                                                                                                           false));

        // Ninject constructor. Sub view models are created before any handler is attached, and the
        // messenger registration comes last, so no message arrives before the child view models
        // and their handlers exist.
        [Inject]
        public LantavoPrintQualitySettingViewModel(ILantavoColorProfileProvider colorProfileProvider,
                                               ILantavoProviders providers,
                                               ILantavoFilterChainManager filterChainManager,
                                               ILantavoFeatureManager featureManager) : base(providers)
        {
            // colorProfileProvider and featureManager are checked before any state is set;
            // filterChainManager is checked further down, after the child view models are built.
            if (colorProfileProvider is null)
            {
                throw new ArgumentNullException(nameof(colorProfileProvider));
            }

            if (featureManager is null)
            {
                throw new ArgumentNullException(nameof(featureManager));
            }

            _featureManager = featureManager;
            // Feature changes only re-evaluate whether the save command can run; Cleanup detaches
            // this handler.
            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            ColorManagementPresetAdministrationViewModel = new LantavoColorManagementPresetAdministrationViewModel(colorProfileProvider);

            FilterLabPresetAdministrationViewModel = new LantavoFilterLabPresetAdministrationViewModel();
            FilterRgbPresetAdministrationViewModel = new LantavoFilterRgbPresetAdministrationViewModel();
            FilterGrayPresetAdministrationViewModel = new LantavoFilterGrayPresetAdministrationViewModel();
            FilterBlackPresetAdministrationViewModel = new LantavoFilterBlackPresetAdministrationViewModel();

            _filterChainManager = filterChainManager ?? throw new ArgumentNullException(nameof(filterChainManager));

            // Each child view model's PropertyChanged drives one view-to-model copy; three of them
            // also raise ColorPickerRequested for histogram-based picks.
            ColorManagementPresetAdministrationViewModel.PropertyChanged += ColorManagementPresetAdministrationViewModel_PropertyChanged;

            FilterLabPresetAdministrationViewModel.PropertyChanged += FilterLabPresetAdministrationViewModel_PropertyChanged;
            FilterLabPresetAdministrationViewModel.ColorPickerRequested += FilterLabPresetAdministrationViewModel_ColorPickerRequested;

            FilterRgbPresetAdministrationViewModel.PropertyChanged += FilterRgbPresetAdministrationViewModel_PropertyChanged;
            FilterRgbPresetAdministrationViewModel.ColorPickerRequested += FilterRgbPresetAdministrationViewModel_ColorPickerRequested;

            FilterGrayPresetAdministrationViewModel.PropertyChanged += FilterGrayPresetAdministrationViewModel_PropertyChanged;
            FilterGrayPresetAdministrationViewModel.ColorPickerRequested += FilterGrayPresetAdministrationViewModel_ColorPickerRequested;

            FilterBlackPresetAdministrationViewModel.PropertyChanged += FilterBlackPresetAdministrationViewModel_PropertyChanged;

            // Own PropertyChanged keeps the unitary setting's colour space and the save command's
            // can-execute up to date.
            PropertyChanged += This_PropertyChanged;
            // A new selection starts a background recalculation of the unitary setting.
            SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;

            // Update messages from this class and from elsewhere, whose category is the unitary
            // print quality preset, lead to a recalculation; the false is keepTargetAlive.
            Messenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this,
                                                                           HandleUpdateViewModelJobMessage,
                                                                           false);
        }

        /// <summary>
        /// Updates the unitary print quality setting. Runs in background thread.
        /// </summary>
        private void UpdateUnitaryPrintQualitySettingFromModel()
        {
            // The selected areas are copied into a list here, so the calculation and the later
            // Any() checks work on one fixed snapshot.
            var jobAreas = SelectedItemsHolder2?.SelectedJobAreas.ToList();
            // The combined setting is computed on the calling background thread; only the view
            // model updates below are moved to the dispatcher.
            var unitaryPrintQualitySetting = LantavoJobItemHelperStatic.CalculateUnitaryPrintQualitySetting(jobAreas);

            // Property changes and child view model copies run through the dispatcher helper,
            // because the child view models raise PropertyChanged that bindings observe.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                                       {
                                                           UnitaryPrintQualitySetting = unitaryPrintQualitySetting;
                                                           // With no unitary setting, the colour space falls
                                                           // back to Off.
                                                           ColorManagementColorSpace = UnitaryPrintQualitySetting?.ColorManagementColorSpace ?? LantavoColorManagementColorSpace.Off;

                                                           // Each channel copy holds its own flag in the "to
                                                           // view model" state, so the PropertyChanged events
                                                           // raised by the copy do not write the same data back
                                                           // to the model. A null filter chain leaves that
                                                           // child view model unchanged.
                                                           CopyDataFromSettingToViewModel(ref _interlockedLab, FilterLabPresetAdministrationViewModel.CopyDataFromItemToViewModel, UnitaryPrintQualitySetting?.FilterChainLab);
                                                           CopyDataFromSettingToViewModel(ref _interlockedRgb, FilterRgbPresetAdministrationViewModel.CopyDataFromItemToViewModel, UnitaryPrintQualitySetting?.FilterChainRgb);
                                                           CopyDataFromSettingToViewModel(ref _interlockedGray, FilterGrayPresetAdministrationViewModel.CopyDataFromItemToViewModel, UnitaryPrintQualitySetting?.FilterChainGray);
                                                           CopyDataFromSettingToViewModel(ref _interlockedBlack, FilterBlackPresetAdministrationViewModel.CopyDataFromItemToViewModel, UnitaryPrintQualitySetting?.FilterChainBlack);

                                                           // Like the filter chain copies above, the ICC copy
                                                           // skips a missing unitary setting.
                                                           CopyDataFromIccSettingToViewModel();

                                                           // Preview is available whenever the snapshot holds
                                                           // at least one job area; an empty selection turns it
                                                           // off for the Lab, RGB and Gray panels.
                                                           FilterLabPresetAdministrationViewModel.PreviewAvailable = jobAreas.Any();
                                                           FilterRgbPresetAdministrationViewModel.PreviewAvailable = jobAreas.Any();
                                                           FilterGrayPresetAdministrationViewModel.PreviewAvailable = jobAreas.Any();
                                                       });
        }

        // Takes the first selected item only if it is a LantavoJobPage, and builds the preset from
        // that page's first job area; otherwise it returns null.
        private LantavoPrintQualityPreset ExtractCurrentPrintQualityPreset()
        {
            return SelectedItemsHolder2.SelectedItems.ElementAtOrDefault(0) is LantavoJobPage jobPage && jobPage.JobAreas.FirstOrDefault() is LantavoJobArea jobArea ? LantavoPrintQualityPreset.ExtractPrintQualityPreset(jobArea) : null;
        }

        /// <summary>
        /// Extracts the print quality preset from the first selected job and applies it to all other selected jobs
        /// </summary>
        private void ExtractAndApplyCurrentColorSettingsToAll()
        {
            // Stays null unless a job area is found; the three trace calls below report which
            // precondition failed.
            LantavoPrintQualityPreset printQualityPreset = null;

            // Only the first selected item is used as the source; the rest of the selection does
            // not matter here.
            if (SelectedItemsHolder2.SelectedItems?.ElementAtOrDefault(0) is ILantavoJobCreationListItem jobCreationListItem)
            {
                // Only the job types PrintPublisher and PrintLegacy are handled; any other job
                // type, or a missing job item, ends with a trace message.
                if (jobCreationListItem.GetAncestor<LantavoJobItem>(true) is LantavoJobItem jobItem && (jobItem.JobType == LantavoJobTypes.PrintPublisher || jobItem.JobType == LantavoJobTypes.PrintLegacy))
                {
                    // The source area is the item's job area ancestor; if there is none, as when a
                    // page or the job itself is selected, its first job area descendant is used.
                    var jobArea = jobCreationListItem.GetAncestor<LantavoJobArea>(true);
                    if (jobArea is null)
                    {
                        jobArea = jobCreationListItem.GetFirstDescendant<LantavoJobArea>(true);
                    }

                    if (jobArea is not null)
                    {
                        printQualityPreset = LantavoPrintQualityPreset.ExtractPrintQualityPreset(jobArea);

                        // The targets are every job area of the job except the source. For
                        // example, a job with areas A, B and C and source B gives A and C.
                        var remainingJobAreas = jobItem.AllJobAreas().ToList();
                        remainingJobAreas.Remove(jobArea);

                        // If the job has only the source area, nothing is propagated and no update
                        // message is sent.
                        if (remainingJobAreas.Any())
                        {
                            // The preset is written first, so the checks in the loop read the
                            // newly applied settings of each target area.
                            LantavoJobItemHelperStatic.PropagateUnitaryPrintQualityPreset(remainingJobAreas, printQualityPreset);

                            foreach (var remainingJobArea in remainingJobAreas)
                            {
                                var printQualitySetting = remainingJobArea.PrintQualitySetting;

                                // The RGB adaptive black/white point is queued only for Color or
                                // ColorGrayBlack areas using ICC colour management whose RGB chain
                                // asks for an adaptive calculation.
                                if (printQualitySetting.ColorMode == LantavoColorMode.Color || printQualitySetting.ColorMode == LantavoColorMode.ColorGrayBlack)
                                {
                                    if (printQualitySetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.Icc && printQualitySetting.FilterChainRgb.BlackWhitePoint.NeedAdaptiveCalculation())
                                    {
                                        // The callback applies the histogram result to the area's
                                        // own settings in ColorGrayBlack mode, matching the RGB
                                        // adaptive path in the RGB PropertyChanged handler.
                                        _filterChainManager.EnqueueAdaptiveBlackWhitePointCalculation(remainingJobArea,
                                                                                                      (histogram, area) => LantavoFilterChainManager.ApplyAdaptiveBlackWhitePoint(histogram, area.PrintQualitySetting, LantavoColorMode.ColorGrayBlack));
                                    }
                                }

                                // The Gray adaptive point is queued separately for Color or Gray
                                // areas, so a Color area can get both an RGB and a Gray
                                // calculation.
                                if ((printQualitySetting.ColorMode == LantavoColorMode.Color || printQualitySetting.ColorMode == LantavoColorMode.Gray) && printQualitySetting.FilterChainGray.BlackWhitePoint.NeedAdaptiveCalculation())
                                {
                                    _filterChainManager.EnqueueAdaptiveBlackWhitePointCalculation(remainingJobArea,
                                                                                                  (histogram, area) => LantavoFilterChainManager.ApplyAdaptiveBlackWhitePoint(histogram, area.PrintQualitySetting, LantavoColorMode.Gray));
                                }
                            }

                            // Range All, unlike the UnlockedOnly range that the colour space and
                            // colour picker paths send.
                            Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(jobItem.Id, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.All));
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Couldn't extract the print quality preset, because the job area is missing.");
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Couldn't apply print quality settings, because the related job item couldn't be found or the job is not a print job.");
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Couldn't apply print quality settings, because the list of selected items is empty.");
            }
        }

        // Copies the combined ICC setting into the ICC child view model. Unlike the filter chain
        // helper, it claims the flag before the null check, and the return inside try still
        // releases the flag in finally.
        private void CopyDataFromIccSettingToViewModel()
        {
            // CompareExchange returns the earlier state. Only a caller that found the flag idle
            // claims it and later resets it.
            var released = Interlocked.CompareExchange(ref _interlockedIcc, InterlockedToViewModel, InterlockedIdle);
            // The field is read again after the exchange: a nested call in the same direction
            // (flag already 1) still runs, but a call while the reverse copy is in progress (flag
            // 2) does nothing.
            if (_interlockedIcc == InterlockedToViewModel)
            {
                try
                {
                    var item = UnitaryPrintQualitySetting?.UnitaryIccSetting;
                    if (item is null)
                    {
                        return;
                    }

                    // The ICC setting is rebuilt with non-null values. A null flag in the unitary
                    // setting falls back to its type's default, except
                    // DisableColorManagementForDeviceCmyk and EnableOverprint, which fall back to
                    // true.
                    var newIccSetting = new LantavoIccSetting
                                        {
                                            RenderingIntent = item.RenderingIntent,
                                            RgbUseEmbeddedProfile = item.RgbUseEmbeddedProfile ?? default,
                                            RgbInputProfileId = item.RgbInputProfileId,
                                            CmykUseEmbeddedProfile = item.CmykUseEmbeddedProfile ?? default,
                                            CmykInputProfileId = item.CmykInputProfileId,
                                            UseX3Profile = item.UseX3Profile ?? default,
                                            UseFastColor = item.UseFastColor ?? default,
                                            DisableColorManagementForDeviceCmyk = item.DisableColorManagementForDeviceCmyk ?? true,
                                            EnableOverprint = item.EnableOverprint ?? true
                                        };

                    // The child view model raises PropertyChanged while it takes the data, and
                    // CopyDataFromViewModelToIccSetting then finds the flag at 1 and skips.
                    ColorManagementPresetAdministrationViewModel.CopyDataFromItemToViewModel(newIccSetting);
                }
                finally
                {
                    // Only the outermost caller resets the flag; a nested call leaves it for the
                    // caller that claimed it.
                    if (released == InterlockedIdle)
                    {
                        Interlocked.Exchange(ref _interlockedIcc, InterlockedIdle);
                    }
                }
            }
        }

        // Writes the ICC child view model's data to the selected areas. It is called for every
        // PropertyChanged of that view model, and skipped while model data is being copied in.
        private void CopyDataFromViewModelToIccSetting()
        {
            // Same claim rule as the model-to-view copy, with the opposite state: this runs only
            // if the flag ends up at 2.
            var released = Interlocked.CompareExchange(ref _interlockedIcc, InterlockedFromViewModel, InterlockedIdle);
            if (_interlockedIcc == InterlockedFromViewModel)
            {
                try
                {
                    var jobAreas = SelectedItemsHolder2.SelectedJobAreas;

                    // A new ICC setting is filled by the child view model, so the child view model
                    // keeps no reference to the object handed to the model.
                    var iccSetting = new LantavoIccSetting();
                    ColorManagementPresetAdministrationViewModel.CopyDataFromViewModelToItem(iccSetting);
                    // After propagation, UpdateCurrentPrintQualityPreset runs and the update
                    // message is sent; that message leads back to a recalculation and, through the
                    // dispatcher, to a guarded model-to-view copy.
                    LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingIccSetting(jobAreas, iccSetting);
                    UpdateCurrentPrintQualityPreset();

                    Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                }
                finally
                {
                    // Released only if this call found the flag idle, as in every copy helper.
                    if (released == InterlockedIdle)
                    {
                        Interlocked.Exchange(ref _interlockedIcc, InterlockedIdle);
                    }
                }
            }
        }

        // Generic model-to-view copy for a filter chain channel. The flag is passed by ref so that
        // one static helper serves all four channel fields.
        private static void CopyDataFromSettingToViewModel<TFilterChain>(ref int interlocked, Action<TFilterChain> copyDataFromItemToViewModel, TFilterChain filterChain)
            where TFilterChain : LantavoFilterChain
        {
            // A missing chain returns before the flag is touched, so the flag stays as it was.
            if (filterChain is null)
            {
                return;
            }

            // Worked example: flag 0 → the exchange sets 1 and returns 0 → the copy runs → finally
            // sees 0 and resets to 0. Flag 2 → the exchange returns 2, the field stays 2 → no
            // copy.
            var released = Interlocked.CompareExchange(ref interlocked, InterlockedToViewModel, InterlockedIdle);
            if (interlocked == InterlockedToViewModel)
            {
                try
                {
                    copyDataFromItemToViewModel(filterChain);
                }
                finally
                {
                    // A call that found the flag already at 1 leaves it at 1 for the outer call to
                    // reset.
                    if (released == InterlockedIdle)
                    {
                        Interlocked.Exchange(ref interlocked, InterlockedIdle);
                    }
                }
            }
        }

        // Generic view-to-model copy: it builds a new chain, lets the child view model fill it,
        // then hands it to setFilterChain, which writes it to the job areas. Each caller passes
        // LantavoFilterChain as the type argument.
        private static void CopyDataFromViewModelToSetting<TFilterChain>(ref int interlocked, Action<TFilterChain> copyDataFromViewModelToItem, Action<TFilterChain> setFilterChain)
            where TFilterChain : LantavoFilterChain, new()
        {
            // Claims the flag in the "from view model" state. While a model-to-view copy holds it
            // at 1, every write-back from that copy's PropertyChanged events is dropped.
            var released = Interlocked.CompareExchange(ref interlocked, InterlockedFromViewModel, InterlockedIdle);
            if (interlocked == InterlockedFromViewModel)
            {
                try
                {
                    // The chain is created and its filters built before the child view model
                    // copies its values into it.
                    var newFilterChain = new TFilterChain().CreateFilters();
                    copyDataFromViewModelToItem(newFilterChain);

                    // setFilterChain runs inside the guarded region. A PropertyChanged event it
                    // triggers in the same channel finds the flag at 2 and runs again without
                    // resetting it.
                    setFilterChain(newFilterChain);
                }
                finally
                {
                    // The flag is released as soon as setFilterChain returns; work that
                    // setFilterChain only queues, such as an adaptive calculation callback,
                    // finishes after the flag is released.
                    if (released == InterlockedIdle)
                    {
                        Interlocked.Exchange(ref interlocked, InterlockedIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Event "PropertyChanged" of SelectedItemsHolder
        /// </summary>
        private void SelectedItemsHolder2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of SelectedItems triggers a recalculation; other property changes
                // of the holder are ignored.
                if (e.PropertyName == nameof(LantavoJobSelectedItemsHolder2.SelectedItems))
                {
                    // The task is not awaited; exceptions inside it are not caught by this try
                    // block.
                    _ = Task.Run(UpdateUnitaryPrintQualitySettingFromModel);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Event "HandleUpdateViewModelJobMessage" 
        /// </summary>
        private void HandleUpdateViewModelJobMessage(LantavoUpdateViewModelJobMessageObject obj)
        {
            try
            {
                // Messages of other categories are ignored. This view model's own sends use this
                // category, so each write-back to the model is followed by a refresh from the
                // model.
                if (obj.UpdateCategory == LantavoJobChangeCategory.UnitaryPrintQualityPreset)
                {
                    // MvvmLight delivers messages on the sender's thread; starting a task here
                    // keeps the calculation off that thread.
                    _ = Task.Run(UpdateUnitaryPrintQualitySettingFromModel);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        // async void event handler; the try/catch traces any failure, so no exception leaves the
        // handler.
        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                // Re-evaluates the save command's can-execute through the dispatcher helper once
                // the feature set has changed.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(SaveCurrentColorSettingsCommand.RaiseCanExecuteChanged).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Requests the calculation of a Lab color exchange.
        /// </summary>
        private void FilterLabPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                LantavoJobArea jobArea;

                // Only ColorExchange is handled for Lab; any other mode is traced as a warning and
                // nothing is queued.
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.ColorExchange:
                        // The area comes from the base class's current selection and is passed
                        // twice: once as the area and once for its current print quality setting.
                        jobArea = GetCurrentJobAreaFromSelection();

                        // The callback writes the Lab colour exchange into the area's settings and
                        // then sends an UnlockedOnly update, which starts a recalculation so the
                        // panel shows the result.
                        _filterChainManager.EnqueueLabColorPickerCalculation(jobArea,
                                                                             jobArea.PrintQualitySetting,
                                                                             e.Rectangle,
                                                                             (histogram, area) =>
                                                                             {
                                                                                 LantavoFilterChainManager.ApplyColorPickerLabColorExchange(histogram, area.PrintQualitySetting);
                                                                                 Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                             });

                        break;

                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}",
                                               e.Mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Requests the calculation of a black and white point.
        /// </summary>
        private void FilterRgbPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                // RGB picks support Black, White and GrayReference. Each queues a histogram
                // calculation over the picked rectangle of the current area.
                switch (e.Mode)
                {
                    case LantavoColorPickerMode.Black:
                        _filterChainManager.EnqueueColorPickerCalculation(GetCurrentJobAreaFromSelection(),
                                                                          e.Rectangle,
                                                                          (histogram, area) =>
                                                                          {
                                                                              // The result goes into the settings of the area
                                                                              // handed back to the callback, not into the child
                                                                              // view model; the update message that follows
                                                                              // refreshes the view model from the model.
                                                                              LantavoFilterChainManager.ApplyColorPickerRgbBlackPoint(histogram, area.PrintQualitySetting);
                                                                              Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                          });

                        break;

                    case LantavoColorPickerMode.White:
                        _filterChainManager.EnqueueColorPickerCalculation(GetCurrentJobAreaFromSelection(),
                                                                          e.Rectangle,
                                                                          (histogram, area) =>
                                                                          {
                                                                              LantavoFilterChainManager.ApplyColorPickerRgbWhitePoint(histogram, area.PrintQualitySetting);
                                                                              Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                          });

                        break;

                    // GrayReference applies a gray correction instead of a black or white point.
                    case LantavoColorPickerMode.GrayReference:
                        _filterChainManager.EnqueueColorPickerCalculation(GetCurrentJobAreaFromSelection(),
                                                                          e.Rectangle,
                                                                          (histogram, area) =>
                                                                          {
                                                                              LantavoFilterChainManager.ApplyColorPickerGrayCorrection(histogram, area.PrintQualitySetting);
                                                                              Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                          });

                        break;

                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}",
                                               e.Mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Requests the calculation of a black and white point.
        /// </summary>
        private void FilterGrayPresetAdministrationViewModel_ColorPickerRequested(object sender, LantavoColorPickerEventArgs e)
        {
            try
            {
                switch (e.Mode)
                {
                    // Gray picks support only Black and White; other modes, including
                    // GrayReference, are traced as warnings.
                    case LantavoColorPickerMode.Black:
                        _filterChainManager.EnqueueColorPickerCalculation(GetCurrentJobAreaFromSelection(),
                                                                          e.Rectangle,
                                                                          (histogram, area) =>
                                                                          {
                                                                              LantavoFilterChainManager.ApplyColorPickerGrayBlackPoint(histogram, area.PrintQualitySetting);
                                                                              Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                          });

                        break;

                    case LantavoColorPickerMode.White:
                        _filterChainManager.EnqueueColorPickerCalculation(GetCurrentJobAreaFromSelection(),
                                                                          e.Rectangle,
                                                                          (histogram, area) =>
                                                                          {
                                                                              LantavoFilterChainManager.ApplyColorPickerGrayWhitePoint(histogram, area.PrintQualitySetting);
                                                                              Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset, LantavoJobChangeRange.UnlockedOnly));
                                                                          });

                        break;

                    default:
                        LantavoTracer.TraceWarning("Unexpected color picker moder {0}",
                                               e.Mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        // Reacts to this view model's own property changes; other property names are ignored.
        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ColorManagementColorSpace):
                        // Keeps the unitary setting's colour space equal to the view model's
                        // colour space, for changes from the command and from recalculation alike.
                        UnitaryPrintQualitySetting.ColorManagementColorSpace = ColorManagementColorSpace;
                        break;

                    case nameof(SelectedPrintQualityPreset):
                        // The save command can run only without a selected preset, so a change of
                        // SelectedPrintQualityPreset must re-evaluate it.
                        SaveCurrentColorSettingsCommand.RaiseCanExecuteChanged();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Color management related PropertyChanged 
        /// </summary>
        private void ColorManagementPresetAdministrationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Any ICC property change causes a full ICC write-back; during a model-to-view
                // copy the flag check in CopyDataFromViewModelToIccSetting stops it.
                CopyDataFromViewModelToIccSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Lab filter chain related PropertyChanged 
        /// </summary>
        private void FilterLabPresetAdministrationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // These two properties are not copied into the filter chain, so changing them must
                // not write the chain back to the model.
                switch (e.PropertyName)
                {
                    case "CurrentColorPickerMode":
                    case "PreviewAvailable":
                        break;

                    default:
                        // The selected areas are read once and captured by the callback, which
                        // runs synchronously inside CopyDataFromViewModelToSetting.
                        var jobAreas = SelectedItemsHolder2.SelectedJobAreas;

                        // Lab has no adaptive branch: every other property change writes a new Lab
                        // chain to the selected areas.
                        CopyDataFromViewModelToSetting<LantavoFilterChain>(ref _interlockedLab, FilterLabPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                                                       filterChain =>
                                                       {
                                                           LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingFilterChainLab(jobAreas, filterChain);
                                                           // The current preset is updated before the update
                                                           // message goes out.
                                                           UpdateCurrentPrintQualityPreset();

                                                           Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                                                       });

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Rgb filter chain related PropertyChanged
        /// </summary>
        private void FilterRgbPresetAdministrationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "CurrentColorPickerMode":
                    case "PreviewAvailable":
                        break;

                    default:
                        // Only the two adaptive flags and the two colourfulness values can lead to
                        // an adaptive black/white point calculation; other RGB properties take the
                        // plain path below.
                        if (e.PropertyName == nameof(FilterRgbPresetAdministrationViewModel.RgbBlackIsAdaptive) ||
                            e.PropertyName == nameof(FilterRgbPresetAdministrationViewModel.RgbWhiteIsAdaptive) ||
                            e.PropertyName == nameof(FilterRgbPresetAdministrationViewModel.RgbBlackValueColorfullness) ||
                            e.PropertyName == nameof(FilterRgbPresetAdministrationViewModel.RgbWhiteValueColorfullness))
                        {
                            // If neither adaptive flag is set, for example when black adaptivity
                            // has just been turned off and white was already off, execution falls
                            // through to the plain write-back.
                            if (FilterRgbPresetAdministrationViewModel.RgbBlackIsAdaptive || FilterRgbPresetAdministrationViewModel.RgbWhiteIsAdaptive)
                            {
                                // In the adaptive path the chain is written to the areas first, so
                                // the queued calculation reads the new settings.
                                CopyDataFromViewModelToSetting<LantavoFilterChain>(ref _interlockedRgb, FilterRgbPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                                                               filterChain =>
                                                               {
                                                                   LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingFilterChainRgb(SelectedItemsHolder2.SelectedJobAreas, filterChain);
                                                                   // The preset update and the update message are
                                                                   // deferred to the callback, so they follow the
                                                                   // adaptive result rather than the intermediate
                                                                   // chain.
                                                                   _filterChainManager.EnqueueAdaptiveBlackWhitePointCalculation(GetCurrentJobAreaFromSelection(),
                                                                                                                                 (histogram, area) =>
                                                                                                                                 {
                                                                                                                                     // RGB results are applied in ColorGrayBlack mode, as
                                                                                                                                     // in the apply-to-all path.
                                                                                                                                     LantavoFilterChainManager.ApplyAdaptiveBlackWhitePoint(histogram, area.PrintQualitySetting, LantavoColorMode.ColorGrayBlack);
                                                                                                                                     UpdateCurrentPrintQualityPreset();
                                                                                                                                     Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                                                                                                                                 });
                                                               });

                                // Leaves the switch so that the plain write-back below does not
                                // run a second time.
                                break;
                            }
                        }

                        // Plain path: write the RGB chain, update the preset, and announce the
                        // change at once.
                        CopyDataFromViewModelToSetting<LantavoFilterChain>(ref _interlockedRgb, FilterRgbPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                                                       filterChain =>
                                                       {
                                                           LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingFilterChainRgb(SelectedItemsHolder2.SelectedJobAreas, filterChain);
                                                           UpdateCurrentPrintQualityPreset();

                                                           Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                                                       });

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Gray filter chain related PropertyChanged
        /// </summary>
        private void FilterGrayPresetAdministrationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "CurrentColorPickerMode":
                    case "PreviewAvailable":
                        break;

                    default:
                        // Gray has no colourfulness properties, so only the two adaptive flags can
                        // start an adaptive calculation.
                        if (e.PropertyName == nameof(FilterGrayPresetAdministrationViewModel.GrayBlackIsAdaptive) ||
                            e.PropertyName == nameof(FilterGrayPresetAdministrationViewModel.GrayWhiteIsAdaptive))
                        {
                            // Either adaptive flag being on is enough; the calculation covers
                            // black and white together.
                            if (FilterGrayPresetAdministrationViewModel.GrayBlackIsAdaptive || FilterGrayPresetAdministrationViewModel.GrayWhiteIsAdaptive)
                            {
                                // Same order as the RGB adaptive path: write the Gray chain, then
                                // queue the calculation on the current area with Gray mode.
                                CopyDataFromViewModelToSetting<LantavoFilterChain>(ref _interlockedGray, FilterGrayPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                                                               filterChain =>
                                                               {
                                                                   LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingFilterChainGray(SelectedItemsHolder2.SelectedJobAreas, filterChain);
                                                                   _filterChainManager.EnqueueAdaptiveBlackWhitePointCalculation(GetCurrentJobAreaFromSelection(),
                                                                                                                                 (histogram, area) =>
                                                                                                                                 {
                                                                                                                                     LantavoFilterChainManager.ApplyAdaptiveBlackWhitePoint(histogram, area.PrintQualitySetting, LantavoColorMode.Gray);
                                                                                                                                     UpdateCurrentPrintQualityPreset();
                                                                                                                                     Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                                                                                                                                 });
                                                               });

                                // Leaves the switch after the adaptive path has been taken.
                                break;
                            }
                        }

                        // Plain Gray path, taken for non-adaptive properties or when both adaptive
                        // flags are off.
                        CopyDataFromViewModelToSetting<LantavoFilterChain>(ref _interlockedGray, FilterGrayPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                                                       filterChain =>
                                                       {
                                                           LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingFilterChainGray(SelectedItemsHolder2.SelectedJobAreas, filterChain);
                                                           UpdateCurrentPrintQualityPreset();

                                                           Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                                                       });

                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Black filter chain related PropertyChanged
        /// </summary>
        private void FilterBlackPresetAdministrationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Black has no ignored property names and no adaptive path, so every
                // PropertyChanged event writes a new Black chain unless a model-to-view copy holds
                // the flag.
                var jobAreas = SelectedItemsHolder2.SelectedJobAreas;

                CopyDataFromViewModelToSetting<LantavoFilterChain>(ref _interlockedBlack, FilterBlackPresetAdministrationViewModel.CopyDataFromViewModelToItem,
                                               filterChain =>
                                               {
                                                   LantavoJobItemHelperStatic.PropagateUnitaryPrintQualitySettingFilterChainBlack(jobAreas, filterChain);
                                                   UpdateCurrentPrintQualityPreset();

                                                   Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UnitaryPrintQualityPreset));
                                               });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        // Detaches every handler the constructor attached and unregisters from the messenger, so
        // this instance no longer reacts after cleanup.
        public override void Cleanup()
        {
            _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;

            ColorManagementPresetAdministrationViewModel.PropertyChanged -= ColorManagementPresetAdministrationViewModel_PropertyChanged;

            FilterLabPresetAdministrationViewModel.PropertyChanged -= FilterLabPresetAdministrationViewModel_PropertyChanged;
            FilterLabPresetAdministrationViewModel.ColorPickerRequested -= FilterLabPresetAdministrationViewModel_ColorPickerRequested;

            FilterRgbPresetAdministrationViewModel.PropertyChanged -= FilterRgbPresetAdministrationViewModel_PropertyChanged;
            FilterRgbPresetAdministrationViewModel.ColorPickerRequested -= FilterRgbPresetAdministrationViewModel_ColorPickerRequested;

            FilterGrayPresetAdministrationViewModel.PropertyChanged -= FilterGrayPresetAdministrationViewModel_PropertyChanged;
            FilterGrayPresetAdministrationViewModel.ColorPickerRequested -= FilterGrayPresetAdministrationViewModel_ColorPickerRequested;

            FilterBlackPresetAdministrationViewModel.PropertyChanged -= FilterBlackPresetAdministrationViewModel_PropertyChanged;

            PropertyChanged -= This_PropertyChanged;

            // Cleared after This_PropertyChanged is detached; bindings still receive the change
            // notification.
            UnitaryPrintQualitySetting = null;

            // The selection holder and messenger subscriptions are removed last, before the base
            // cleanup.
            SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
            Messenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this, HandleUpdateViewModelJobMessage);

            base.Cleanup();
        }
    }
}
