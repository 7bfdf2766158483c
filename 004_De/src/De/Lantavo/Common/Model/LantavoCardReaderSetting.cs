namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings of the card reader: which keys it uses and the keys, kept encrypted.
    /// </summary>
    [DataContract]
    public class LantavoCardReaderSetting
    {
        private LantavoCardKeyMode _cardKeyMode;
        private string _cardKeyA;
        private string _cardKeyAEncrypted;
        private string _cardKeyAPublicKey;
        private byte[] _cardKeyASalt;
        private byte[] _cardKeyANonce;
        private string _cardKeyB;
        private string _cardKeyBEncrypted;
        private string _cardKeyBPublicKey;
        private byte[] _cardKeyBSalt;
        private byte[] _cardKeyBNonce;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoCardReaderSetting"/> class with its defaults.
        /// </summary>
        public LantavoCardReaderSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets which keys are used.
        /// </summary>
        [DataMember]
        public LantavoCardKeyMode CardKeyMode
        {
            get { return _cardKeyMode; }
            set { _cardKeyMode = value; }
        }

        /// <summary>
        /// Gets or sets key A in plain text (only on its way in).
        /// </summary>
        [DataMember]
        public string CardKeyA
        {
            get { return _cardKeyA; }
            set { _cardKeyA = value; }
        }

        /// <summary>
        /// Gets or sets key A encrypted.
        /// </summary>
        [DataMember]
        public string CardKeyAEncrypted
        {
            get { return _cardKeyAEncrypted; }
            set { _cardKeyAEncrypted = value; }
        }

        /// <summary>
        /// Gets or sets the public key key A was encrypted with.
        /// </summary>
        [DataMember]
        public string CardKeyAPublicKey
        {
            get { return _cardKeyAPublicKey; }
            set { _cardKeyAPublicKey = value; }
        }

        /// <summary>
        /// Gets or sets the salt of the encryption of key A.
        /// </summary>
        [DataMember]
        public byte[] CardKeyASalt
        {
            get { return _cardKeyASalt; }
            set { _cardKeyASalt = value; }
        }

        /// <summary>
        /// Gets or sets the nonce of the encryption of key A.
        /// </summary>
        [DataMember]
        public byte[] CardKeyANonce
        {
            get { return _cardKeyANonce; }
            set { _cardKeyANonce = value; }
        }

        /// <summary>
        /// Gets or sets key B in plain text (only on its way in).
        /// </summary>
        [DataMember]
        public string CardKeyB
        {
            get { return _cardKeyB; }
            set { _cardKeyB = value; }
        }

        /// <summary>
        /// Gets or sets key B encrypted.
        /// </summary>
        [DataMember]
        public string CardKeyBEncrypted
        {
            get { return _cardKeyBEncrypted; }
            set { _cardKeyBEncrypted = value; }
        }

        /// <summary>
        /// Gets or sets the public key key B was encrypted with.
        /// </summary>
        [DataMember]
        public string CardKeyBPublicKey
        {
            get { return _cardKeyBPublicKey; }
            set { _cardKeyBPublicKey = value; }
        }

        /// <summary>
        /// Gets or sets the salt of the encryption of key B.
        /// </summary>
        [DataMember]
        public byte[] CardKeyBSalt
        {
            get { return _cardKeyBSalt; }
            set { _cardKeyBSalt = value; }
        }

        /// <summary>
        /// Gets or sets the nonce of the encryption of key B.
        /// </summary>
        [DataMember]
        public byte[] CardKeyBNonce
        {
            get { return _cardKeyBNonce; }
            set { _cardKeyBNonce = value; }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        /// <param name="mergeMode">With <see cref="LantavoCardReaderSettingMergeMode.KeepKeys"/>, a key the setting does not carry is kept.</param>
        public void Merge(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode)
        {
            if (setting == null)
            {
                return;
            }

            CardKeyMode = setting.CardKeyMode;
            CardKeyA = setting.CardKeyA;
            CardKeyB = setting.CardKeyB;
            if (mergeMode == LantavoCardReaderSettingMergeMode.Simple || setting.CardKeyAEncrypted != null)
            {
                CardKeyAEncrypted = setting.CardKeyAEncrypted;
                CardKeyAPublicKey = setting.CardKeyAPublicKey;
                CardKeyASalt = setting.CardKeyASalt;
                CardKeyANonce = setting.CardKeyANonce;
            }
            if (mergeMode == LantavoCardReaderSettingMergeMode.Simple || setting.CardKeyBEncrypted != null)
            {
                CardKeyBEncrypted = setting.CardKeyBEncrypted;
                CardKeyBPublicKey = setting.CardKeyBPublicKey;
                CardKeyBSalt = setting.CardKeyBSalt;
                CardKeyBNonce = setting.CardKeyBNonce;
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _cardKeyMode = LantavoCardKeyMode.None;
            _cardKeyA = null;
            _cardKeyAEncrypted = null;
            _cardKeyAPublicKey = null;
            _cardKeyASalt = null;
            _cardKeyANonce = null;
            _cardKeyB = null;
            _cardKeyBEncrypted = null;
            _cardKeyBPublicKey = null;
            _cardKeyBSalt = null;
            _cardKeyBNonce = null;
        }
    }
}
