namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Keeps the fonts that clients send for stamps in the Font folder of the server's resource directory
    /// and lists them as font presets.
    /// </summary>
    public class LantavoFontPresetManager : ILantavoFontPresetManager, ILantavoPresetManager<LantavoFontEntry>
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
    
        /// <inheritdoc/>
        public ReaderWriterLockSlim ReaderWriterLock { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// The fonts in the font folder, one entry per file, named after it.
        /// </summary>
        public ReadOnlyCollection<LantavoFontEntry> Presets
        {
            get
            {
                var id = 1;
                return Directory.EnumerateFiles(_resourceFontAbsoluteFolder).OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .Select(x => new LantavoFontEntry { Id = id++, DisplayName = Path.GetFileName(x), IsActive = true, IsVisible = true, TagType = LantavoTagType.User })
                    .ToList().AsReadOnly();
            }
        }

        /// <inheritdoc/>
        public void Initialize()
        {
            Initialize(true);
        }

        /// <inheritdoc/>
        public void Initialize(bool doCheckList)
        {
            LantavoNewTools.CheckOrCreateDirectory(_resourceFontAbsoluteFolder);
        }

        /// <summary>
        /// Refuses every entry: a font comes to the server as a file (<see cref="AddFontEntry"/>), not as a preset.
        /// </summary>
        public IEnumerable<(string name, int index, bool successful)> AddUpdatePresets(IEnumerable<LantavoFontEntry> entries)
        {
            return entries.Select(x => (nameof(LantavoFontEntry), x.Id, false)).ToList();
        }
    }
}
