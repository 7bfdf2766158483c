namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Gives the media a target can print on.
    /// </summary>
    public interface ILantavoMediaInfoSubsetProvider
    {
        /// <summary>
        /// Gives the media subsets of a target; null when the target is not known.
        /// </summary>
        /// <param name="targetId">The id of the target.</param>
        ReadOnlyObservableCollection<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId);

        /// <summary>
        /// Gives the media subset of a target that names the same media as an identifier; null when there is none.
        /// </summary>
        /// <param name="targetId">The id of the target.</param>
        /// <param name="mediaIdentifier">The identifier of the media.</param>
        LantavoMediaInfoSubset GetMediaInfoSubsetForTargetByIdentifier(long targetId, LantavoMediaIdentifier mediaIdentifier);

        /// <summary>
        /// Occurs when the media subsets of a target have changed.
        /// </summary>
        event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;
    }
}
