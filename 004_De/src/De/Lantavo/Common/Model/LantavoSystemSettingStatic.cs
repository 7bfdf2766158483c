namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The system settings read from the application configuration only.
    /// </summary>
    [DataContract]
    public class LantavoSystemSettingStatic
    {
        private string _pinFormat;
        private bool _setSecurePrintingModeToRequireUserForUnauthenticatedUser;
        private string _idScope;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSystemSettingStatic"/> class with its defaults.
        /// </summary>
        public LantavoSystemSettingStatic()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the format of the PIN.
        /// </summary>
        [DataMember]
        public string PinFormat
        {
            get { return _pinFormat; }
            set { _pinFormat = value; }
        }

        /// <summary>
        /// Gets or sets whether secure printing requires a user for an unauthenticated user.
        /// </summary>
        [DataMember]
        public bool SetSecurePrintingModeToRequireUserForUnauthenticatedUser
        {
            get { return _setSecurePrintingModeToRequireUserForUnauthenticatedUser; }
            set { _setSecurePrintingModeToRequireUserForUnauthenticatedUser = value; }
        }

        /// <summary>
        /// Gets or sets the id scope of the cloud device provisioning.
        /// </summary>
        [DataMember]
        public string IdScope
        {
            get { return _idScope; }
            set { _idScope = value; }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _pinFormat = null;
            _setSecurePrintingModeToRequireUserForUnauthenticatedUser = false;
            _idScope = null;
        }
    }
}
