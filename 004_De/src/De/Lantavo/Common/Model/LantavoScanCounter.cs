namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// How much the scanner of the system has scanned.
    /// </summary>
    [DataContract]
    public class LantavoScanCounter
    {
        private long _count;
        private double _monoArea;
        private double _colorArea;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoScanCounter"/> class with its defaults.
        /// </summary>
        public LantavoScanCounter()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the number of scans.
        /// </summary>
        [DataMember]
        public long Count
        {
            get { return _count; }
            set { _count = value; }
        }

        /// <summary>
        /// Gets or sets the area scanned in black and white in square meters.
        /// </summary>
        [DataMember]
        public double MonoArea
        {
            get { return _monoArea; }
            set { _monoArea = value; }
        }

        /// <summary>
        /// Gets or sets the area scanned in colour in square meters.
        /// </summary>
        [DataMember]
        public double ColorArea
        {
            get { return _colorArea; }
            set { _colorArea = value; }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        public void Merge(LantavoScanCounter setting)
        {
            if (setting == null)
            {
                return;
            }

            Count = setting.Count;
            MonoArea = setting.MonoArea;
            ColorArea = setting.ColorArea;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _count = 0;
            _monoArea = 0.0;
            _colorArea = 0.0;
        }
    }
}
