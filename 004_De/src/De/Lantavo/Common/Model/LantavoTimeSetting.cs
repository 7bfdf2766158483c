namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The clock of the server machine: its time, its time zone and the time zones it knows.
    /// </summary>
    [DataContract]
    public class LantavoTimeSetting
    {
        private DateTime _currentTime;
        private string _currentTimeZoneId;
        private List<LantavoTimeZone> _timeZones;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTimeSetting"/> class with its defaults.
        /// </summary>
        public LantavoTimeSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the current local time.
        /// </summary>
        [DataMember]
        public DateTime CurrentTime
        {
            get { return _currentTime; }
            set { _currentTime = value; }
        }

        /// <summary>
        /// Gets or sets the id of the current time zone.
        /// </summary>
        [DataMember]
        public string CurrentTimeZoneId
        {
            get { return _currentTimeZoneId; }
            set { _currentTimeZoneId = value; }
        }

        /// <summary>
        /// Gets or sets the time zones of the machine.
        /// </summary>
        [DataMember]
        public List<LantavoTimeZone> TimeZones
        {
            get { return _timeZones; }
            set { _timeZones = value; }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _currentTime = DateTime.MinValue;
            _currentTimeZoneId = null;
            _timeZones = new List<LantavoTimeZone>();
        }
    }
}
