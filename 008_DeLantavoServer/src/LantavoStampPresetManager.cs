/*
 * Builds and serves the stamp presets. The constructor fills a fixed list of nine text
 * placeholders, and InitSystemList seeds three logic stamps whose image path and size come from
 * the injected image preset manager. After initialization, FinalizeInitialization hides each
 * seeded visible stamp whose resolved image file is missing on disk. Placeholder reads and image
 * path lookups take the reader/writer lock exposed by the base class, and every placeholder also
 * holds a reference to that same lock.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Handles all stamp related entities.
    /// </summary>
    public class LantavoStampPresetManager
        : LantavoPresetManager<LantavoStampPreset>, ILantavoStampPresetManager
    {
        #region Constants

        /// <summary>
        /// The initial color channel value.
        /// All system stamps will set this value.
        /// </summary>
        private const short INITIAL_COLOR_VALUE = 0;

        /// <summary>
        /// Value for opaque color
        /// </summary>
        private const short FIXED_ALPHA_VALUE = 255;

        #endregion

        #region Properties

        /// <summary>
        /// Hides the inherited Placeholders member and returns a copy of the list taken under the
        /// read lock, so callers can iterate it without holding the lock and cannot change the
        /// stored list.
        /// </summary>
        public new ReadOnlyCollection<LantavoPlaceholder> Placeholders
        {
            get
            {
                ReaderWriterLock.EnterReadLock();
                try
                {
                    // ToList copies the entries before wrapping them, so the returned collection
                    // does not change when _placeholders changes.
                    return _placeholders.ToList().AsReadOnly();
                }
                finally
                {
                    ReaderWriterLock.ExitReadLock();
                }
            }
        }

        #endregion

        #region Fields

        private readonly List<LantavoPlaceholder> _placeholders = new List<LantavoPlaceholder>();

        private readonly ILantavoImagePresetManager _imagePresetManager;

        #endregion

        #region Constructors / Initialization

        /// <summary>
        /// Base constructor arguments run first, then the placeholders are built;
        /// _imagePresetManager is assigned last and throws on null.
        /// </summary>
        [Ninject.Inject]
        public LantavoStampPresetManager(
            ILantavoSessionManager sessionManager,
            ILantavoSettingManager settingManager,
            ILantavoImagePresetManager imagePresetManager)
            : base(LantavoChanges.StampPresets,
            "stamp_presets.xml",
            sessionManager,
            settingManager,
            true,
            null,
            true)
        {
            InitPlaceholderList();
            _imagePresetManager = imagePresetManager
                ?? throw new ArgumentNullException(nameof(imagePresetManager));
        }

        /// <summary>
        /// Calls CreateSystemStampPreset, which reads _imagePresetManager, so this must run after
        /// the constructor has assigned that field.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat($"{nameof(SystemUserList)} not yet created"));
            }

            // IDs must be >= 1, but <= 1073741823, must be unique and should not contain gaps, since user defined items and additional system entries of later versions start with the next following ID

            //// logic only stamp presets
            SystemUserList.AddListEntry(CreateSystemStampPreset(1, nameof(LantavoCommonResource.StampPreset_NoStamp_Name), "No Stamp", LantavoStampPresetIconKey.NoStamp, null, null));
            // Confidential and Demo each pass a text and an image file name; the stored ImagePath
            // is whatever storage name the image preset manager returns, not the file name given
            // here.
            SystemUserList.AddListEntry(CreateSystemStampPreset(2, nameof(LantavoCommonResource.StampPreset_Confidential_Name), "Confidential", LantavoStampPresetIconKey.DefaultStamp, "Confidential", "Confidential.tif"));
            SystemUserList.AddListEntry(CreateSystemStampPreset(3, nameof(LantavoCommonResource.StampPreset_Demo_Name), "Demo", LantavoStampPresetIconKey.DefaultStamp, "Demo", "Demo.tif"));
        }

        /// <summary>
        /// Runs the base finalization first, then checks the seeded stamps' image files.
        /// </summary>
        protected override void FinalizeInitialization()
        {
            base.FinalizeInitialization();

            // Only the seeded (Logic) stamps are checked here.
            foreach (LantavoStampPreset stampPreset in SystemUserList.InnerList.Where(x => x.TagType == LantavoTagType.Logic && x.IsVisible && !string.IsNullOrEmpty(x.Setting.ImagePath)))
            {
                // ResolveImagePath sits outside the try, so an exception it throws leaves this
                // method; only failures in the existence check and trace are caught.
                string imagePath = ResolveImagePath(stampPreset.Setting.ImagePath);
                try
                {
                    // A missing file hides the stamp rather than removing it, so it stays in the
                    // list with its ID. No Stamp and any stamp whose image lookup failed have an
                    // empty ImagePath and are filtered out above, so they are never hidden here.
                    if (!File.Exists(imagePath))
                    {
                        stampPreset.IsVisible = false;
                        LantavoTracer.TraceInfo("Removing stamp " + stampPreset.DisplayName + " because image " + stampPreset.Setting.ImagePath + " not found");
                    }
                }
                catch (Exception e)
                {
                    // The exception is traced and the loop goes on with the next stamp.
                    LantavoTracer.TraceException(e);
                }
            }
        }

        /// <summary>
        /// Every seeded stamp shares the same layout: no border, anchored bottom centre, turned 45
        /// degrees, opaque merging, text below the image, font height 20 and opacity 0.5; only ID,
        /// name, icon, text and image differ.
        /// </summary>
        private LantavoStampPreset CreateSystemStampPreset(
            int id,
            string localizationKey,
            string displayName,
            LantavoStampPresetIconKey iconKey,
            string? textContent,
            string? imageFileName)
        {
            var sys = new LantavoStampPreset
            {
                Id = id,
                IconKey = iconKey,
                TagType = LantavoTagType.Logic, // Mark all system stamps as logic (see LantavoCoreReleaseConfig.OnlyLogicData).
                IsActive = true
            }.SetLocalizedDisplayName(localizationKey, displayName);

            sys.Setting.Border = new LantavoMillimeterBorder(0);
            sys.Setting.Anchor = LantavoAnchorPage.BottomCenter;
            sys.Setting.Angle = 45d;
            sys.Setting.MergingMethod = LantavoStampMergingMethod.Opaque;
            sys.Setting.TextImagePlacement = LantavoTextImagePlacement.TextBottomImageTop;
            sys.Setting.TextImageHorizontalSpacing = 2.0;
            sys.Setting.ScaleWithImage = false;
            sys.Setting.ScalePositionWithImage = false;
            sys.Setting.TextContent = textContent ?? string.Empty;
            // The first three channels take INITIAL_COLOR_VALUE (0) and the last takes
            // FIXED_ALPHA_VALUE (255).
            sys.Setting.TextFontColor = new LantavoColorQuad(INITIAL_COLOR_VALUE, INITIAL_COLOR_VALUE, INITIAL_COLOR_VALUE, FIXED_ALPHA_VALUE);
            sys.Setting.TextFontFamily = string.Empty;
            sys.Setting.TextFontHeight = 20d;
            sys.Setting.TextFontIsBold = false;
            sys.Setting.TextFontIsItalic = false;
            sys.Setting.TextFontIsUnderline = false;
            sys.Setting.Opacity = 0.5;

            // A null file name is passed as an empty string, as for No Stamp.
            if (!_imagePresetManager.GetSystemImageInfo(imageFileName ?? string.Empty, out double width, out double height, out string storageFileName))
            {
                // When the lookup fails, the stamp gets an empty path and zero size instead of
                // whatever the out parameters held; FinalizeInitialization then skips it because
                // its ImagePath is empty.
                storageFileName = string.Empty;
                width = 0;
                height = 0;
            }
            sys.Setting.ImagePath = storageFileName;
            sys.Setting.ImageWidth = width;
            sys.Setting.ImageHeight = height;
            return sys;
        }

        /// <summary>
        /// IDs are handed out in call order, so the nine placeholders get IDs 1 to 9; adding one in
        /// the middle shifts the IDs of all that follow.
        /// </summary>
        private void InitPlaceholderList()
        {
            /* The IDs must be unique, but can be in any order. */
            int id = 1;

            // Each placeholder gets the manager's own lock, so its reads and writes serialize with
            // the manager's.
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.CommonPlaceholder_CurrentDate_Name,
                Description = LantavoCommonResource.CommonPlaceholder_CurrentDate_Description,
                LocalizationKey = "Placeholder_CurrentDate_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.CommonPlaceholder_CurrentTime_Name,
                Description = LantavoCommonResource.CommonPlaceholder_CurrentTime_Description,
                LocalizationKey = "Placeholder_CurrentTime_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.StampPlaceholder_PageNumber_Name,
                Description = LantavoCommonResource.StampPlaceholder_PageNumber_Description,
                LocalizationKey = "Placeholder_PageNumber_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.StampPlaceholder_SourcePageNumber_Name,
                Description = LantavoCommonResource.StampPlaceholder_SourcePageNumber_Description,
                LocalizationKey = "Placeholder_SourcePageNumber_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.StampPlaceholder_FileName_Name,
                Description = LantavoCommonResource.StampPlaceholder_FileName_Description,
                LocalizationKey = "Placeholder_FileName_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Name,
                Description = LantavoCommonResource.CommonPlaceholder_AccountingTagOne_Description,
                LocalizationKey = "Placeholder_AccountingTagOne_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.CommonPlaceholder_JobUser_Name,
                Description = LantavoCommonResource.CommonPlaceholder_JobUser_Description,
                LocalizationKey = "Placeholder_UserName_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Name,
                Description = LantavoCommonResource.CommonPlaceholder_AccountingTagTwo_Description,
                LocalizationKey = "Placeholder_AccountingTagTwo_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
            AddPlaceholder(new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = LantavoCommonResource.CommonPlaceholder_PrinterName_Name,
                Description = LantavoCommonResource.CommonPlaceholder_PrinterName_Description,
                LocalizationKey = "Placeholder_PrinterName_Tooltip",
                ReaderWriterLock = ReaderWriterLock
            });
        }

        /// <summary>
        /// Takes no lock; it is only called from InitPlaceholderList during construction.
        /// </summary>
        private void AddPlaceholder(LantavoPlaceholder placeholder)
        {
            _placeholders.Add(placeholder);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resolves the image path linked to the given file name
        /// </summary>
        public string ResolveImagePath(string imageSubpathName)
        {
            // The read lock is held for the whole delegated lookup, so it serializes with writers
            // of the same lock.
            ReaderWriterLock.EnterReadLock();
            try
            {
                return _imagePresetManager.ResolveImagePath(imageSubpathName);
            }
            finally
            {
                ReaderWriterLock.ExitReadLock();
            }
        }

        #endregion
    }
}
