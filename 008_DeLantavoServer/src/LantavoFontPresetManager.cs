namespace De.Lantavo.Server
{
    using System;
    using System.IO;
    using De.Lantavo.Common;

    /// <summary>
    /// Keeps the fonts that clients send for stamps in the Font folder of the server's resource directory.
    /// </summary>
    public class LantavoFontPresetManager : ILantavoFontPresetManager
    {
        /// <summary>The name of the font folder below the resource directory.</summary>
        public const string FontFolder = "Font";

        private readonly string _resourceFontAbsoluteFolder;

        /// <summary>
        /// Creates the manager for the resource directory of the server setting and creates its font folder.
        /// </summary>
        /// <param name="settingManager">The setting manager.</param>
        [Ninject.Inject]
        public LantavoFontPresetManager(ILantavoSettingManager settingManager)
        {
            if (settingManager == null)
            {
                throw new ArgumentNullException(nameof(settingManager));
            }

            var path = settingManager.ServerSetting.ResourceDirectory;
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("{0} not found: {1}".ExceptionFormat("ResourceDirectory", path));
            }

            _resourceFontAbsoluteFolder = Path.Combine(path, FontFolder);
            LantavoNewTools.CheckOrCreateDirectory(_resourceFontAbsoluteFolder);
        }

        /// <inheritdoc/>
        public string ResolveFontPath(string fontSubpathName)
        {
            return Path.Combine(_resourceFontAbsoluteFolder, fontSubpathName);
        }

        /// <inheritdoc/>
        public string CombinePathWithFileName(string fileNamePath)
        {
            return LantavoNewTools.CombinePathWithFileName(_resourceFontAbsoluteFolder, fileNamePath);
        }

        /// <inheritdoc/>
        public bool AddFontEntry(string absoluteFileName)
        {
            var expected = CombinePathWithFileName(absoluteFileName);
            if (!string.Equals(absoluteFileName, expected, StringComparison.OrdinalIgnoreCase) || !File.Exists(absoluteFileName))
            {
                LantavoTracer.TraceWarning("Font {0} could not be added! Wrong path.", absoluteFileName);
                return false;
            }

            return true;
        }
    }
}
