namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// A time zone of the server machine.
    /// </summary>
    [DataContract]
    public class LantavoTimeZone
    {
        private string _id;
        private string _displayName;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTimeZone"/> class with its defaults.
        /// </summary>
        public LantavoTimeZone()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the id of the time zone.
        /// </summary>
        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the name shown for the time zone.
        /// </summary>
        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _id = null;
            _displayName = null;
        }
    }
}
