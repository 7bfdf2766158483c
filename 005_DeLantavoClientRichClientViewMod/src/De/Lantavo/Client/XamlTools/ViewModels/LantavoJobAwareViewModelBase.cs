namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;

    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common.Model;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// The base of the view models that show the current job. Switching the current job detaches
    /// the old one, attaches the new one, raises PropertyChanged("CurrentJobItem") and then lets the
    /// view model re-read the job.
    /// </summary>
    public abstract class LantavoJobAwareViewModelBase : ViewModelBase
    {
        private LantavoJobItem _currentJobItem;

        /// <summary>
        /// Creates the view model.
        /// </summary>
        /// <param name="jobItemsController">The controller of the client's jobs.</param>
        protected LantavoJobAwareViewModelBase(ILantavoJobItemsController jobItemsController)
        {
            if (jobItemsController == null)
            {
                throw new ArgumentNullException(nameof(jobItemsController));
            }
        }

        /// <summary>
        /// The job the view model shows; null for none.
        /// </summary>
        public LantavoJobItem CurrentJobItem
        {
            get => _currentJobItem;
            set
            {
                if (!ReferenceEquals(_currentJobItem, value))
                {
                    UnregisterJobItem(_currentJobItem);
                    _currentJobItem = value;
                    RegisterJobItem(_currentJobItem);
                    RaisePropertyChanged(nameof(CurrentJobItem));
                    HandleJobItemChanged();
                }
            }
        }

        /// <inheritdoc/>
        public override void Cleanup()
        {
            UnregisterJobItem(_currentJobItem);
            base.Cleanup();
        }

        /// <summary>
        /// Attaches the view model to a job that becomes current (may be null).
        /// </summary>
        /// <param name="jobItem">The job.</param>
        protected virtual void RegisterJobItem(LantavoJobItem jobItem)
        {
        }

        /// <summary>
        /// Detaches the view model from a job that is no longer current (may be null).
        /// </summary>
        /// <param name="jobItem">The job.</param>
        protected virtual void UnregisterJobItem(LantavoJobItem jobItem)
        {
        }

        /// <summary>
        /// Called after the current job changed.
        /// </summary>
        protected virtual void HandleJobItemChanged()
        {
        }
    }
}
