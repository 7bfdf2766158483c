/*
 * Keeps a tri-state DoNest flag and an IsNestingAllowed flag in step with the current job item's
 * print setting and job areas. DoNest maps to NestingMode in both directions. Setting DoNest
 * writes the mode and sends a job update message. NestingMode changes on the registered item's
 * print setting are read back through UpdateDoNest. IsNestingAllowed is recomputed on the thread
 * pool when CurrentJobItem changes or a job area or page setting message arrives, then assigned
 * through LantavoDispatcherHelper.
 */
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Nesting")]
    public class LantavoNestingSettingViewModel : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Null means no mapped mode, either because there is no current item or because
        /// NestingMode is None; true stands for SheetAndColor and false for Copy.
        /// </summary>
        private bool? _doNest;
        public bool? DoNest
        {
            get { return _doNest; }
            set
            {
                // The equality check also ends the round trip: writing NestingMode can bring
                // UpdateDoNest back here with the same value, which then does nothing.
                if (_doNest != value)
                {
                    _doNest = value;
                    if (CurrentJobItem != null)
                    {
                        // A null value leaves NestingMode untouched but still raises the change,
                        // and with it the update message.
                        if (_doNest.HasValue && _doNest.Value == true)
                            CurrentJobItem.PrintSetting.NestingMode = LantavoNestMode.SheetAndColor;
                        else if (_doNest.HasValue && _doNest.Value == false)
                            CurrentJobItem.PrintSetting.NestingMode = LantavoNestMode.Copy;
                    }
                    RaisePropertyChanged(DoNestPropertyName);
                }
            }
        }
        public const string DoNestPropertyName = "DoNest";

        public ILantavoProviders Providers { get; private set; }
        public LantavoNestingSettingViewModel(ILantavoJobItemsController jobItemsController, ILantavoProviders providers) : base(jobItemsController)
        {
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));
            if (providers.PageSizeProvider == null)
                throw new ArgumentException($"{nameof(providers)}.{nameof(ILantavoProviders.PageSizeProvider)} is null");
            this.Providers = providers;
            // Listening to its own PropertyChanged turns DoNest edits into job update messages and
            // CurrentJobItem switches into a fresh IsNestingAllowed calculation.
            PropertyChanged += LantavoNestingSettingViewModel_PropertyChanged;
            Messenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this, HandleMessageObject);
        }

        private void LantavoNestingSettingViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == DoNestPropertyName)
                {
                    // Sent with category NestingControlParameter and range Current; this instance
                    // receives it too.
                    if (CurrentJobItem != null)
                        Messenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(CurrentJobItem.Id, LantavoJobChangeCategory.NestingControlParameter, LantavoJobChangeRange.Current));
                }
                else if (e.PropertyName == nameof(this.CurrentJobItem))
                {
                    // Exceptions thrown inside the task are not caught by this try block.
                    System.Threading.Tasks.Task.Run(UpdateIsNestingAllowed);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HandleMessageObject(LantavoUpdateViewModelJobMessageObject obj)
        {
            try
            {
                // Only JobAreaSetting and PageSetting trigger a recalculation; every other
                // category, including the NestingControlParameter messages this class sends, falls
                // through.
                switch (obj.UpdateCategory)
                {
                    case LantavoJobChangeCategory.JobAreaSetting:
                    case LantavoJobChangeCategory.PageSetting:
                        System.Threading.Tasks.Task.Run(UpdateIsNestingAllowed);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PrintSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Reflects NestingMode changes made elsewhere back into DoNest.
                if (e.PropertyName == nameof(LantavoPrintSetting.NestingMode))
                    UpdateDoNest();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            // The base runs first, then the print setting handler is detached, so a replaced item
            // no longer drives DoNest.
            base.UnregisterJobItem(jobItem);
            if (jobItem != null)
            {
                jobItem.PrintSetting.PropertyChanged -= PrintSetting_PropertyChanged;
            }
        }

        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            base.RegisterJobItem(jobItem);
            if (jobItem != null)
            {
                // Only the registered item's NestingMode changes reach UpdateDoNest.
                jobItem.PrintSetting.PropertyChanged += PrintSetting_PropertyChanged;
            }
        }

        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();
            // Syncs DoNest from the new item's NestingMode, or to null when there is no item.
            UpdateDoNest();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            this.PropertyChanged -= LantavoNestingSettingViewModel_PropertyChanged;
            Messenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this, HandleMessageObject);
        }

        /// <summary>
        /// No current job gives false, a job without areas gives true, otherwise panels and folding
        /// decide. For example, HorizontalPanelMode None with Folding.DoFolding false gives true; a
        /// null Folding, or any horizontal panel mode other than None, gives false.
        /// </summary>
        private void UpdateIsNestingAllowed()
        {
            bool val = false;
            // Read once into a local because CurrentJobItem can change while this runs on the
            // thread pool.
            var currentJob = this.CurrentJobItem;
            if (currentJob != null)
            {
                var areas = currentJob.AllJobAreas();
                if (areas.Any())
                {
                    var panelInfo = LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(areas);
                    var finishing = LantavoJobItemHelperStatic.CalculateUnitaryFinishing(areas, Providers);
                    val = panelInfo.HorizontalPanelMode == LantavoPanelMode.None && finishing?.Folding != null && !finishing.Folding.DoFolding;
                }
                else
                    val = true;
            }
            // The setter raises PropertyChanged, so the value computed off the calling thread is
            // handed to LantavoDispatcherHelper to assign.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => { IsNestingAllowed = val; });
        }

        public static readonly string IsNestingAllowedPropertyName = nameof(IsNestingAllowed);
        private bool _isNestingAllowed;
        public bool IsNestingAllowed
        {
            get { return _isNestingAllowed; }
            // Written only by UpdateIsNestingAllowed.
            private set
            {
                if (_isNestingAllowed != value)
                {
                    _isNestingAllowed = value;
                    RaisePropertyChanged(nameof(this.IsNestingAllowed));
                }
            }
        }

        private void UpdateDoNest()
        {
            if (CurrentJobItem == null)
                DoNest = null;
            else
            {
                switch (CurrentJobItem.PrintSetting.NestingMode)
                {
                    case LantavoNestMode.None:
                        DoNest = null;
                        break;
                    case LantavoNestMode.Copy:
                        DoNest = false;
                        break;
                    case LantavoNestMode.SheetAndColor:
                        DoNest = true;
                        break;
                    // An unknown mode only logs a warning and leaves DoNest at its previous value.
                    default:
                        LantavoTracer.TraceWarning($"Unsupported nesting mode {CurrentJobItem.PrintSetting.NestingMode}");
                        break;
                }
            }
        }
    }
}
