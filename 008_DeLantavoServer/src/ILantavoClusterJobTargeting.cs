using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Fills in media and print mode identifiers on job areas before jobs are sent to cluster
    /// targets.
    /// </summary>
    public interface ILantavoClusterJobTargeting
    {
        /// <summary>
        /// Resolves the media and print mode identifier.
        /// </summary>
        /// <remarks>
        /// Works on all customs print modes and sets the identifieres and name accordingly.
        /// </remarks>
        /// <param name="jobArea">The job area.</param>
        /// <param name="mediaInfoSubsets">The media info subsets.</param>
        void ResolveMediaAndPrintModeIdentifier(LantavoJobArea jobArea, IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets);
    }
}
