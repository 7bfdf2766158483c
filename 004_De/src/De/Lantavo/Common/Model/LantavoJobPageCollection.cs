namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The pages of all files of a job; a page added is added to its file.
    /// </summary>
    public class LantavoJobPageCollection : IEnumerable<LantavoJobPage>
    {
        private readonly LantavoJobItem _jobItem;

        /// <summary>
        /// Creates the view of a job's pages.
        /// </summary>
        /// <param name="jobItem">The job.</param>
        public LantavoJobPageCollection(LantavoJobItem jobItem)
        {
            _jobItem = jobItem ?? throw new ArgumentNullException(nameof(jobItem));
        }

        /// <summary>
        /// Adds a page to its file (the job's first file when it names none); a page its file already holds stays once.
        /// </summary>
        /// <param name="jobPage">The page.</param>
        public void Add(LantavoJobPage jobPage)
        {
            if (jobPage == null)
            {
                throw new ArgumentNullException(nameof(jobPage));
            }

            var jobFile = jobPage.JobFile ?? _jobItem.JobFiles.FirstOrDefault()
                ?? throw new InvalidOperationException("The job has no file to add the page to.");
            if (!_jobItem.JobFiles.Contains(jobFile))
            {
                _jobItem.JobFiles.Add(jobFile);
            }

            if (!jobFile.JobPages.Contains(jobPage))
            {
                jobPage.JobFile = jobFile;
                jobFile.JobPages.Add(jobPage);
            }
        }

        /// <summary>
        /// Gives the position of a page among the pages of all files of the job.
        /// </summary>
        /// <param name="jobPage">The page.</param>
        /// <returns>The zero-based position; -1 when the job does not hold the page.</returns>
        public int IndexOf(LantavoJobPage jobPage)
        {
            var index = 0;
            foreach (var page in _jobItem.AllJobPages())
            {
                if (ReferenceEquals(page, jobPage))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <inheritdoc />
        public IEnumerator<LantavoJobPage> GetEnumerator()
        {
            return _jobItem.AllJobPages().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
