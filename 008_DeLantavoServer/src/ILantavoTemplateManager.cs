using System;
using System.Collections.Generic;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Keeps the job templates: the built-in defaults, the users' templates, the last job of each client and the
    /// working copies clients edit.
    /// </summary>
    public interface ILantavoTemplateManager
    {
        /// <summary>
        /// Gets whether the manager is initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Opens the template storage and creates the default templates.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Lists the subsets of the users' templates.
        /// </summary>
        IReadOnlyList<LantavoJobTemplateSubset> CalculateUserTemplateSubsetList();

        /// <summary>
        /// Gets the default template of a job type; null when there is none.
        /// </summary>
        LantavoJobTemplate GetDefaultTemplate(LantavoJobTypes jobType);

        /// <summary>
        /// Gets a working, stored or default template by id; null when there is none.
        /// </summary>
        LantavoJobTemplate GetTemplate(Guid templateId);

        /// <summary>
        /// Replaces the job item of a working template; false when it is no working template.
        /// </summary>
        bool UpdateTemplate(Guid templateId, LantavoJobItem jobItem);

        /// <summary>
        /// Creates a working copy of a template.
        /// </summary>
        LantavoJobTemplate ConstructWorkingTemplate(Guid templateId);

        /// <summary>
        /// Removes a working template; false when the id was no working template.
        /// </summary>
        bool RetireWorkingTemplate(Guid templateId);

        /// <summary>
        /// Creates a user template from a job, or overwrites the user's template of the same name and kind.
        /// </summary>
        Guid CreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate);

        /// <summary>
        /// Renames a stored template.
        /// </summary>
        void RenameTemplate(Guid templateId, string newName);

        /// <summary>
        /// Makes a stored template private or public.
        /// </summary>
        void SetTemplatePrivacy(Guid templateId, bool isPrivate);

        /// <summary>
        /// Hides a stored template.
        /// </summary>
        void DeleteTemplate(Guid templateId);

        /// <summary>
        /// Stores a job as the last job template of a client.
        /// </summary>
        Guid SaveLastJobTemplate(Guid clientId, LantavoJobItem jobItem);

        /// <summary>
        /// Builds a working template from a running job; null when none can be built.
        /// </summary>
        LantavoJobTemplate ConstructWorkingTemplateFromJob(LantavoJobItem jobItem, Guid clientId);

        /// <summary>
        /// Gets the last job template of a client for a job type; null when there is none.
        /// </summary>
        LantavoJobTemplate GetLastJobTemplate(Guid clientId, LantavoJobTypes jobType);
    }
}
