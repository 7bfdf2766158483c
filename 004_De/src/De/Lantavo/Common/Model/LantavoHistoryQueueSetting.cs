namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The quotas of the history and the stored job queues.
    /// </summary>
    [DataContract]
    public class LantavoHistoryQueueSetting : INotifyPropertyChanged
    {
        private int _queueSize;
        private int _maxQueueSize;
        private int _maximumNumberOfJobs;
        private bool _purgeByJobCountEnabled;
        private bool _secureFileShredding;
        private int _storedQueueSize;
        private int _maximumNumberOfStoredJobs;
        private bool _storedJobsQuotaByCountEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoHistoryQueueSetting"/> class with its defaults.
        /// </summary>
        public LantavoHistoryQueueSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the size of the history queue in gigabytes; 0 keeps no job.
        /// </summary>
        [DataMember]
        public int QueueSize
        {
            get { return _queueSize; }
            set { SetValue(ref _queueSize, value, nameof(QueueSize)); }
        }

        /// <summary>
        /// Gets or sets the largest size of the history queue in gigabytes.
        /// </summary>
        [DataMember]
        public int MaxQueueSize
        {
            get { return _maxQueueSize; }
            set { SetValue(ref _maxQueueSize, value, nameof(MaxQueueSize)); }
        }

        /// <summary>
        /// Gets or sets the largest number of jobs in the history queue.
        /// </summary>
        [DataMember]
        public int MaximumNumberOfJobs
        {
            get { return _maximumNumberOfJobs; }
            set { SetValue(ref _maximumNumberOfJobs, value, nameof(MaximumNumberOfJobs)); }
        }

        /// <summary>
        /// Gets or sets whether the history queue is purged by the number of jobs.
        /// </summary>
        [DataMember]
        public bool PurgeByJobCountEnabled
        {
            get { return _purgeByJobCountEnabled; }
            set { SetValue(ref _purgeByJobCountEnabled, value, nameof(PurgeByJobCountEnabled)); }
        }

        /// <summary>
        /// Gets or sets whether the files of removed jobs are shredded.
        /// </summary>
        [DataMember]
        public bool SecureFileShredding
        {
            get { return _secureFileShredding; }
            set { SetValue(ref _secureFileShredding, value, nameof(SecureFileShredding)); }
        }

        /// <summary>
        /// Gets or sets the size of the stored queue in gigabytes.
        /// </summary>
        [DataMember]
        public int StoredQueueSize
        {
            get { return _storedQueueSize; }
            set { SetValue(ref _storedQueueSize, value, nameof(StoredQueueSize)); }
        }

        /// <summary>
        /// Gets or sets the largest number of stored jobs.
        /// </summary>
        [DataMember]
        public int MaximumNumberOfStoredJobs
        {
            get { return _maximumNumberOfStoredJobs; }
            set { SetValue(ref _maximumNumberOfStoredJobs, value, nameof(MaximumNumberOfStoredJobs)); }
        }

        /// <summary>
        /// Gets or sets whether the stored queue is limited by the number of jobs.
        /// </summary>
        [DataMember]
        public bool StoredJobsQuotaByCountEnabled
        {
            get { return _storedJobsQuotaByCountEnabled; }
            set { SetValue(ref _storedJobsQuotaByCountEnabled, value, nameof(StoredJobsQuotaByCountEnabled)); }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoHistoryQueueSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            QueueSize = setting.QueueSize;
            MaxQueueSize = setting.MaxQueueSize;
            MaximumNumberOfJobs = setting.MaximumNumberOfJobs;
            PurgeByJobCountEnabled = setting.PurgeByJobCountEnabled;
            SecureFileShredding = setting.SecureFileShredding;
            StoredQueueSize = setting.StoredQueueSize;
            MaximumNumberOfStoredJobs = setting.MaximumNumberOfStoredJobs;
            StoredJobsQuotaByCountEnabled = setting.StoredJobsQuotaByCountEnabled;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _queueSize = 0;
            _maxQueueSize = 0;
            _maximumNumberOfJobs = 0;
            _purgeByJobCountEnabled = false;
            _secureFileShredding = false;
            _storedQueueSize = 0;
            _maximumNumberOfStoredJobs = 0;
            _storedJobsQuotaByCountEnabled = false;
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
