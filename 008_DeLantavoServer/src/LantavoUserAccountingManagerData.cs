namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The setting of the user accounting as the server keeps it in <c>accounting.xml</c>: secure print, when the
    /// accounting fields are cleared, the restriction of each accounting field and the domain setting.
    /// </summary>
    [DataContract]
    public class LantavoUserAccountingManagerData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoUserAccountingManagerData"/> class with its defaults.
        /// </summary>
        public LantavoUserAccountingManagerData()
        {
            SetDefaults();
        }

        /// <summary>Gets or sets whether jobs are printed only for a known, logged-on user.</summary>
        [DataMember]
        public bool EnforceSecuredPrint { get; set; }

        /// <summary>Gets or sets whether the accounting fields are cleared after a print job is submitted.</summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitPrint { get; set; }

        /// <summary>Gets or sets whether the accounting fields are cleared after a copy job is submitted.</summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitCopy { get; set; }

        /// <summary>Gets or sets whether the accounting fields are cleared after a scan job is submitted.</summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitScan { get; set; }

        /// <summary>Gets or sets the restriction of each accounting field, by tag id.</summary>
        [DataMember]
        public Dictionary<int, LantavoAccountingFieldRestriction> FieldRestrictions { get; set; }

        /// <summary>Gets the domain setting; the instance stays the same, merges change its values.</summary>
        [DataMember]
        public LantavoDomainSetting DomainSetting { get; private set; }

        /// <summary>
        /// Takes over everything read from a file: the values, the restrictions and the domain setting's values.
        /// </summary>
        /// <param name="other">The data read.</param>
        public void Merge(LantavoUserAccountingManagerData other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            EnforceSecuredPrint = other.EnforceSecuredPrint;
            ClearAccountingAfterSubmitPrint = other.ClearAccountingAfterSubmitPrint;
            ClearAccountingAfterSubmitCopy = other.ClearAccountingAfterSubmitCopy;
            ClearAccountingAfterSubmitScan = other.ClearAccountingAfterSubmitScan;
            FieldRestrictions = new Dictionary<int, LantavoAccountingFieldRestriction>(other.FieldRestrictions ?? new Dictionary<int, LantavoAccountingFieldRestriction>());
            if (other.DomainSetting != null)
            {
                CopyDomainSetting(other.DomainSetting);
            }
        }

        /// <summary>
        /// Takes over a setting a client sent.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <returns>Whether anything changed, and whether the domain setting changed.</returns>
        public (bool settingHasChange, bool isDomainSettingChanged) MergeSetting2(LantavoUserAccountingSetting setting)
        {
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            var changed = EnforceSecuredPrint != setting.EnforceSecuredPrint
                || ClearAccountingAfterSubmitPrint != setting.ClearAccountingAfterSubmitPrint
                || ClearAccountingAfterSubmitCopy != setting.ClearAccountingAfterSubmitCopy
                || ClearAccountingAfterSubmitScan != setting.ClearAccountingAfterSubmitScan;
            EnforceSecuredPrint = setting.EnforceSecuredPrint;
            ClearAccountingAfterSubmitPrint = setting.ClearAccountingAfterSubmitPrint;
            ClearAccountingAfterSubmitCopy = setting.ClearAccountingAfterSubmitCopy;
            ClearAccountingAfterSubmitScan = setting.ClearAccountingAfterSubmitScan;

            foreach (var entry in setting.FieldRestriction)
            {
                if (!FieldRestrictions.TryGetValue(entry.Key, out var restriction) || restriction != entry.Value)
                {
                    FieldRestrictions[entry.Key] = entry.Value;
                    changed = true;
                }
            }

            var domainChanged = false;
            if (setting.DomainSetting != null)
            {
                domainChanged = CopyDomainSetting(setting.DomainSetting);
            }

            return (changed || domainChanged, domainChanged);
        }

        /// <summary>
        /// Makes the setting clients get (the domain setting without its password).
        /// </summary>
        /// <returns>The setting.</returns>
        public LantavoUserAccountingSetting MakeSetting()
        {
            var domainSetting = DomainSetting.DeepClone();
            domainSetting.Password = null;
            return new LantavoUserAccountingSetting
            {
                EnforceSecuredPrint = EnforceSecuredPrint,
                ClearAccountingAfterSubmitPrint = ClearAccountingAfterSubmitPrint,
                ClearAccountingAfterSubmitCopy = ClearAccountingAfterSubmitCopy,
                ClearAccountingAfterSubmitScan = ClearAccountingAfterSubmitScan,
                FieldRestriction = new Dictionary<int, LantavoAccountingFieldRestriction>(FieldRestrictions),
                DomainSetting = domainSetting,
            };
        }

        private bool CopyDomainSetting(LantavoDomainSetting source)
        {
            var target = DomainSetting;
            var changed = false;
            void Set<T>(T current, T value, Action<T> set)
            {
                if (!Equals(current, value))
                {
                    set(value);
                    changed = true;
                }
            }

            Set(target.ServerName, source.ServerName, x => target.ServerName = x);
            Set(target.Container, source.Container, x => target.Container = x);
            Set(target.UserName, source.UserName, x => target.UserName = x);
            Set(target.SslUsage, source.SslUsage, x => target.SslUsage = x);
            Set(target.ServerPollingInterval, source.ServerPollingInterval, x => target.ServerPollingInterval = x);
            Set(target.AllowAuthenticateByCard, source.AllowAuthenticateByCard, x => target.AllowAuthenticateByCard = x);
            if (source.PasswordEncrypted != null || source.Password != null)
            {
                Set(target.Password, source.Password, x => target.Password = x);
                Set(target.PasswordEncrypted, source.PasswordEncrypted, x => target.PasswordEncrypted = x);
                Set(target.PasswordPublicKey, source.PasswordPublicKey, x => target.PasswordPublicKey = x);
                Set(target.PasswordSalt, source.PasswordSalt, x => target.PasswordSalt = x);
                Set(target.PasswordNonce, source.PasswordNonce, x => target.PasswordNonce = x);
            }

            if (!Same(target.GroupToRoleDictionary, source.GroupToRoleDictionary))
            {
                target.GroupToRoleDictionary = Copy(source.GroupToRoleDictionary);
                changed = true;
            }

            if (!Same(target.AttributeToPropertyDictionary, source.AttributeToPropertyDictionary))
            {
                target.AttributeToPropertyDictionary = Copy(source.AttributeToPropertyDictionary);
                changed = true;
            }

            return changed;
        }

        private static bool Same(Dictionary<string, string> left, Dictionary<string, string> right)
        {
            return (left?.Count ?? 0) == (right?.Count ?? 0)
                && (left == null || left.All(x => right.TryGetValue(x.Key, out var value) && value == x.Value));
        }

        private static LantavoDomainSetting.LantavoStringToStringDictionary Copy(Dictionary<string, string> source)
        {
            var copy = new LantavoDomainSetting.LantavoStringToStringDictionary();
            foreach (var entry in source ?? new Dictionary<string, string>())
            {
                copy[entry.Key] = entry.Value;
            }

            return copy;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            FieldRestrictions = new Dictionary<int, LantavoAccountingFieldRestriction>();
            DomainSetting = new LantavoDomainSetting();
        }
    }
}
