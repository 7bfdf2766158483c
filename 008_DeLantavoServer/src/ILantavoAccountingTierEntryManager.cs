using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Tier entries are kept as presets and as list entries, so edits come through the preset and
    /// list paths and also through ApplyTierChanges.
    /// </summary>
    public interface ILantavoAccountingTierEntryManager : ILantavoPresetManager<LantavoAccountingTierEntry>, ILantavoListEntryProvider<LantavoAccountingTierEntry>
    {
        /// <summary>
        /// accounting tiers info archiving notification has been approved by the admin
        /// </summary>
        bool EulaApproved { get; set; }

        /// <summary>
        /// Check for conflicts in tier change request (e.g. one boundery exists twice).
        /// </summary>
        /// <param name="boundaryChange">The boundary change.</param>
        /// <returns>Valid if true.</returns>
        bool BoundaryChangeValid(LantavoAccountingTiersBoundaryChanges boundaryChange);

        /// <summary>
        /// Applies the tier changes.
        /// </summary>
        /// <param name="tierChanges">The accounting tiers.</param>
        /// <returns>True if sucessfully applied.</returns>
        bool ApplyTierChanges(LantavoAccountingTiersChanges tierChanges);

        /// <summary>
        /// Raised after tiers change, so listeners can recompute totals that depend on the tier
        /// boundaries.
        /// </summary>
        event EventHandler<EventArgs> TiersChanged;
    }
}
