namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The kind of a job template; a client's template request names the kind it asks for
    /// (the standard template, a template by id, the latest template of the user).
    /// </summary>
    public enum LantavoTemplateType
    {
        /// <summary>A default template of the server.</summary>
        Default = 0,
        /// <summary>Same as <see cref="Default"/>: the standard template for the job type is asked for.</summary>
        StandardTemplate = Default,
        /// <summary>A template a user created.</summary>
        User = 1,
        /// <summary>Same as <see cref="User"/>: the template with the given id is asked for, else the standard one.</summary>
        TemplateFromIdOrStandardTemplate = User,
        /// <summary>The template of the user's last job.</summary>
        LastUser = 2,
        /// <summary>Same as <see cref="LastUser"/>: the user's latest template is asked for, else the standard one.</summary>
        LatestTemplateOrStandardTemplate = LastUser,
        /// <summary>A working template of a job in editing.</summary>
        Working = 3,
        /// <summary>A template made of a job item.</summary>
        JobItem = 4,
    }
}
