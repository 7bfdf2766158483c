namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The setting of an e-mail print preset: the custom keywords of the e-mails sent, written as
    /// "name=value" pairs separated by semicolons, and the dictionary read from them.
    /// </summary>
    [DataContract]
    public class LantavoEmailPrintSetting : INotifyPropertyChanged
    {
        private string _emailSendCustomKeywords;
        private Dictionary<string, string> _emailSendCustomKeywordDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool _handlerInstalled;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the custom keywords ("name=value" pairs separated by semicolons).</summary>
        [DataMember]
        public string EmailSendCustomKeywords
        {
            get
            {
                return _emailSendCustomKeywords;
            }

            set
            {
                if (_emailSendCustomKeywords != value)
                {
                    _emailSendCustomKeywords = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EmailSendCustomKeywords)));
                }
            }
        }

        /// <summary>Gets the custom keywords by name, as last read from <see cref="EmailSendCustomKeywords"/>.</summary>
        public IReadOnlyDictionary<string, string> EmailSendCustomKeywordDictionary => _emailSendCustomKeywordDictionary ?? (_emailSendCustomKeywordDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));

        /// <summary>
        /// Reads the keyword dictionary from <see cref="EmailSendCustomKeywords"/>; a pair without a name
        /// is left out, a later pair of the same name wins.
        /// </summary>
        public void UpdateEmailSendCustomKeywordDictionary()
        {
            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (_emailSendCustomKeywords ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                string name = (separator < 0 ? pair : pair.Substring(0, separator)).Trim();
                if (name.Length > 0)
                {
                    dictionary[name] = separator < 0 ? string.Empty : pair.Substring(separator + 1).Trim();
                }
            }

            _emailSendCustomKeywordDictionary = dictionary;
        }

        /// <summary>
        /// Keeps the keyword dictionary in step with <see cref="EmailSendCustomKeywords"/> from now on
        /// (a setting read from a file has no handler); installing it twice does nothing.
        /// </summary>
        public void InstallEmailSendCustomKeywordEventHandler()
        {
            if (_handlerInstalled)
            {
                return;
            }

            _handlerInstalled = true;
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(EmailSendCustomKeywords))
                {
                    UpdateEmailSendCustomKeywordDictionary();
                }
            };
        }
    }
}
