namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a client's request for a job item ended.
    /// </summary>
    public enum LantavoJobItemResult
    {
        /// <summary>The job item is given.</summary>
        Success = 0,

        /// <summary>The job item could not be given because of an error on the server.</summary>
        InternalError = 1,

        /// <summary>There is no job item with the id.</summary>
        DoesNotExist = 2,

        /// <summary>The token given for a securely printed job is wrong.</summary>
        SecurityTokenWrong = 3,

        /// <summary>The template the job item refers to is missing.</summary>
        TemplateMissing = 4,

        /// <summary>No template was found for the job type or template id asked for.</summary>
        TemplateNotFound = 5,
    }
}
