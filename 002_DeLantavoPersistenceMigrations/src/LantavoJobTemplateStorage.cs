namespace De.Lantavo.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Stores the job templates in the database directory, one DataContract XML file per template.
    /// </summary>
    /// <remarks>
    /// Each retrieval reads the templates anew and hands them to the fixup given at initialization, so a caller
    /// changes its own copy; a change is kept only by storing or updating the template.
    /// </remarks>
    public static class LantavoJobTemplateStorage
    {
        private const string TemplateFolderName = "JobTemplates";

        private static readonly object _syncTemplates = new object();
        private static string _templateDirectory;
        private static Action<LantavoJobTemplate> _fixup;

        /// <summary>
        /// Points the storage at the templates folder of a database directory and creates the folder.
        /// </summary>
        /// <param name="databaseDirectory">The database directory of the server.</param>
        /// <param name="fixup">What is done with each template read, before it is handed out.</param>
        public static void Initialize(string databaseDirectory, Action<LantavoJobTemplate> fixup)
        {
            lock (_syncTemplates)
            {
                _templateDirectory = Path.Combine(databaseDirectory, TemplateFolderName);
                _fixup = fixup;
                Directory.CreateDirectory(_templateDirectory);
            }
        }

        /// <summary>
        /// Gets the template with an id.
        /// </summary>
        /// <param name="templateId">The id of the template.</param>
        /// <returns>The template; null when there is none with this id.</returns>
        public static LantavoJobTemplate RetrieveJobTemplate(Guid templateId)
        {
            lock (_syncTemplates)
            {
                return ReadTemplate(GetTemplateFile(templateId));
            }
        }

        /// <summary>
        /// Gets the first template that matches a condition.
        /// </summary>
        /// <param name="predicate">The condition.</param>
        /// <returns>The template; null when none matches.</returns>
        public static LantavoJobTemplate RetrieveFirstJobTemplate(Func<LantavoJobTemplate, bool> predicate)
        {
            lock (_syncTemplates)
            {
                return ReadTemplates().FirstOrDefault(predicate);
            }
        }

        /// <summary>
        /// Stores a template, replacing the stored one with the same id.
        /// </summary>
        /// <param name="template">The template.</param>
        public static void StoreJobTemplate(LantavoJobTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            lock (_syncTemplates)
            {
                LantavoXmlManager.SerializeInto(GetTemplateFile(template.Id), template);
            }
        }

        /// <summary>
        /// Changes the template with an id and stores it.
        /// </summary>
        /// <param name="templateId">The id of the template.</param>
        /// <param name="updater">The change.</param>
        /// <returns>The changed template; null when there is none with this id.</returns>
        public static LantavoJobTemplate UpdateJobTemplate(Guid templateId, Action<LantavoJobTemplate> updater)
        {
            lock (_syncTemplates)
            {
                return Update(ReadTemplate(GetTemplateFile(templateId)), updater);
            }
        }

        /// <summary>
        /// Changes the first template that matches a condition and stores it.
        /// </summary>
        /// <param name="predicate">The condition.</param>
        /// <param name="updater">The change.</param>
        /// <returns>The changed template; null when none matches.</returns>
        public static LantavoJobTemplate UpdateFirstJobTemplate(Func<LantavoJobTemplate, bool> predicate, Action<LantavoJobTemplate> updater)
        {
            lock (_syncTemplates)
            {
                return Update(ReadTemplates().FirstOrDefault(predicate), updater);
            }
        }

        /// <summary>
        /// Lists the subsets of the visible templates that match a condition (a deleted template is hidden).
        /// </summary>
        /// <param name="predicate">The condition.</param>
        /// <returns>The subsets of the matching templates.</returns>
        public static IReadOnlyList<LantavoJobTemplateSubset> CalculateJobTemplateSubsetList(Func<LantavoJobTemplate, bool> predicate)
        {
            lock (_syncTemplates)
            {
                return ReadTemplates().Where(x => x.JobItem.IsVisible).Where(predicate).Select(x => new LantavoJobTemplateSubset(x)).ToList();
            }
        }

        private static LantavoJobTemplate Update(LantavoJobTemplate template, Action<LantavoJobTemplate> updater)
        {
            if (template != null)
            {
                updater(template);
                LantavoXmlManager.SerializeInto(GetTemplateFile(template.Id), template);
            }

            return template;
        }

        private static string GetTemplateFile(Guid templateId)
        {
            if (_templateDirectory == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, typeof(LantavoJobTemplateStorage).FullName));
            }

            return Path.Combine(_templateDirectory, templateId.ToString("D") + ".xml");
        }

        private static IEnumerable<LantavoJobTemplate> ReadTemplates()
        {
            GetTemplateFile(Guid.Empty);
            return Directory.GetFiles(_templateDirectory, "*.xml").OrderBy(x => x, StringComparer.Ordinal).Select(ReadTemplate).Where(x => x != null);
        }

        private static LantavoJobTemplate ReadTemplate(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }

            var template = LantavoXmlManager.DeserializeFrom<LantavoJobTemplate>(file);
            _fixup?.Invoke(template);
            return template;
        }
    }
}
