using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Image presets, with lookups of image size and path.
    /// </summary>
    public interface ILantavoImagePresetManager : ILantavoPresetManager<LantavoImageEntry>
    {
        /// <summary>
        /// Returns false when the image is not found; the sizes are in millimetres and the path is
        /// relative.
        /// </summary>
        bool GetSystemImageInfo(string imageFileName, out double widthMillimeter, out double heightMillimeter, out string relativeImagePath);

        /// <summary>
        /// Resolves the image path.
        /// </summary>
        /// <param name="imageSubpathName">Name of the image for example myimages/my_cool_image.svg.</param>
        string ResolveImagePath(string imageSubpathName);
        /// <summary>
        /// Builds the full path for a name relative to the image folder.
        /// </summary>
        string CombinePathWithFileName(string fileNamePath);
        /// <summary>
        /// Registers an image file given by its full path; returns whether it was added.
        /// </summary>
        bool AddImageEntry(string absoluteFileName);
    }
}
