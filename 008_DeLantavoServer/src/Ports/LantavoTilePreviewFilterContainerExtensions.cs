using De.Lantavo.Common.Model;
using De.Lantavo.Server;
using System.Linq;

namespace De.Lantavo.Common.Ports
{
    /// <summary>
    /// Joins the filter containers of tile previews to the server's stamp presets.
    /// </summary>
    public static class LantavoTilePreviewFilterContainerExtensions
    {
        /// <summary>
        /// Gives the stamp a tile preview shows: a copy of the active stamp preset the container names, with
        /// its image path resolved; <c>null</c> (no stamp) when there is no container or no such preset.
        /// </summary>
        /// <param name="filterContainer">The filter container of the preview.</param>
        /// <param name="stampPresetProvider">The stamp presets.</param>
        public static LantavoStampSetting AdjustStampForPreview(this LantavoTilePreviewFilterContainer filterContainer, ILantavoStampPresetProvider stampPresetProvider)
        {
            var stampPreset = filterContainer == null
                ? null
                : stampPresetProvider?.ActiveListEntries.FirstOrDefault(x => x.Id == filterContainer.StampId);
            if (stampPreset?.Setting == null)
            {
                return null;
            }

            var stamp = new LantavoStampSetting(stampPreset.Setting);
            stamp.ImagePath = stampPresetProvider.ResolveImagePath(stamp.ImagePath);
            return stamp;
        }
    }
}
