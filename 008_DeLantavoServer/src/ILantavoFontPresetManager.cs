using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Resolves font files kept below the server's font folder.
    /// </summary>
    public interface ILantavoFontPresetManager
    {
        /// <summary>
        /// Resolves the font path.
        /// </summary>
        /// <param name="fontSubpathName">Name of the font file for example myfonts/arial.ttf or myfonts/arial.ttf.cache .</param>
        string ResolveFontPath(string fontSubpathName);
        /// <summary>
        /// Builds the full path for a name relative to the font folder.
        /// </summary>
        string CombinePathWithFileName(string fileNamePath);
        /// <summary>
        /// Registers a font file given by its full path; returns whether it was added.
        /// </summary>
        bool AddFontEntry(string absoluteFileName);
    }
}
