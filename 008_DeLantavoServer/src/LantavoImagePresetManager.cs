/*
 * Maintains a list of image presets backed by image files under the resource directory's Image
 * folder, which is split into System and User subfolders. The constructor fixes the three absolute
 * folder paths. Initialize creates those folders, scans the User folder into the list and
 * reconciles visible entries with the files on disk. GetImageInfo reads an image's size in
 * millimetres, and both adding and checking entries use it. Saving entries that are marked not
 * visible also deletes their image files, but only inside the Image folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    public class LantavoImagePresetManager : LantavoPresetManager<LantavoImageEntry>, ILantavoImagePresetManager
    {
        public const string ImageFolder = "Image";

        public const string SystemSubfolder = "System";

        public const string UserSubfolder = "User";

        /// <summary>
        /// Dots-per-inch value used when an image reports a resolution of 0, so the millimetre
        /// conversion still has a divisor-like value to work with.
        /// </summary>
        private const double _defaultResolution = 300.0;

        private readonly string _resourceImageAbsoluteFolder;

        private readonly string _resourceImageSystemAbsoluteFolder;

        private readonly string _resourceImageUserAbsoluteFolder;

        [Ninject.InjectAttribute]
        public LantavoImagePresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.ImagePreset, "image_resources.xml", sessionManager, settingManager, false)
        {
            // The resource directory must already exist, or construction fails. The Image
            // subfolders themselves are only created later, in Initialize.
            var path = settingManager.ServerSetting.ResourceDirectory;
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("{0} not found: {1}".ExceptionFormat("ResourceDirectory", path));
            }

            _resourceImageAbsoluteFolder = Path.Combine(path, ImageFolder);
            _resourceImageSystemAbsoluteFolder = Path.Combine(_resourceImageAbsoluteFolder, SystemSubfolder);
            _resourceImageUserAbsoluteFolder = Path.Combine(_resourceImageAbsoluteFolder, UserSubfolder);
        }

        protected override void InitSystemList()
        {
            // System entries get ids 1, 2, 3… in enumeration order and are written straight into
            // SystemUserList, bypassing the preset-manager add path.
            InitList(LantavoTagType.System, false);
        }

        public override void Initialize(bool doCheckList)
        {
            // Base initialization has to run first, because InitList and CheckList throw while
            // SystemUserList is still null.
            base.Initialize(doCheckList);

            LantavoNewTools.CheckOrCreateDirectory(_resourceImageAbsoluteFolder);
            LantavoNewTools.CheckOrCreateDirectory(_resourceImageSystemAbsoluteFolder);
            LantavoNewTools.CheckOrCreateDirectory(_resourceImageUserAbsoluteFolder);

            // The User folder is scanned after the folders exist. CheckList then runs whatever
            // doCheckList says, so entries whose files were removed while the server was down get
            // corrected.
            InitUserList();
            CheckList();
        }

        public static bool GetImageInfo(string fullFileName, out double widthMillimeter, out double heightMillimeter)
        {
            if (File.Exists(fullFileName))
            {
                // The stream is opened outside the try block, so I/O errors such as a locked file
                // propagate to the caller. Only ArgumentException from decoding is turned into a
                // false result.
                using (var fs = new FileStream(fullFileName, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        using (var image = Image.FromStream(fs, false, false))
                        {
                            var horizontalResolution = image.HorizontalResolution != 0 ? image.HorizontalResolution : _defaultResolution;
                            var verticalResolution = image.VerticalResolution != 0 ? image.VerticalResolution : _defaultResolution;

                            // The rounded PhysicalDimension value is treated as a pixel count and
                            // converted with the resolution for its axis. Width and height use
                            // separate resolutions because an image can have different horizontal
                            // and vertical dpi.
                            widthMillimeter = Convert.ToInt64(Math.Round(image.PhysicalDimension.Width)).FromPixelToMillimeter(horizontalResolution);
                            heightMillimeter = Convert.ToInt64(Math.Round(image.PhysicalDimension.Height)).FromPixelToMillimeter(verticalResolution);
                        }
                        // A decoded image with a zero size still fills the out values but reports
                        // false, so callers treat it like an unreadable file.
                        return widthMillimeter > 0 && heightMillimeter > 0;
                    }
                    catch (ArgumentException)
                    {
                        // Invalid format
                        widthMillimeter = 0;
                        heightMillimeter = 0;
                        return false;
                    }
                }
            }
            else
            {
                widthMillimeter = 0;
                heightMillimeter = 0;
                return false;
            }
        }

        public bool GetSystemImageInfo(string imageFileName, out double widthMillimeter, out double heightMillimeter, out string relativeImagePath)
        {
            // The relative path is always returned, even when the file is missing and the result
            // is false. It has the form "System\name" and is relative to the Image folder.
            relativeImagePath = Path.Combine(SystemSubfolder, imageFileName);
            return GetImageInfo(Path.Combine(_resourceImageAbsoluteFolder, relativeImagePath), out widthMillimeter, out heightMillimeter);
        }

        public string ResolveImagePath(string imageSubpathName)
        {
            // If imageSubpathName is rooted, Path.Combine returns it unchanged. The deletion code
            // therefore checks the resolved path against the Image root itself.
            return Path.Combine(_resourceImageAbsoluteFolder, imageSubpathName);
        }

        public string CombinePathWithFileName(string fileNamePath)
        {
            return LantavoNewTools.CombinePathWithFileName(_resourceImageUserAbsoluteFolder, fileNamePath);
        }

        public bool AddImageEntry(string absoluteFileName)
        {
            // The disposed check comes before the initialization check, so a disposed instance
            // always reports ObjectDisposedException.
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(GetType().FullName));
            }

            // The write lock covers both the path classification and the add, so the duplicate
            // lookup in the private overload cannot race with other writers.
            ReaderWriterLock.EnterWriteLock();
            try
            {
                var filename = Path.GetFileName(absoluteFileName);

                var absoluteFileNameUser = Path.Combine(_resourceImageUserAbsoluteFolder, filename);
                // Only a file directly inside the User or System folder is accepted. The path is
                // rebuilt from the bare file name and compared as a case-insensitive string. For
                // example, "...\Image\User\a.png" matches, while a file in a deeper subfolder, a
                // relative path or a path in another folder falls through to the warning.
                if (string.Equals(absoluteFileName, absoluteFileNameUser, StringComparison.OrdinalIgnoreCase))
                {
                    // Id 0 and usePresetManager true send the entry through AddUpdatePresets
                    // rather than writing directly to the list.
                    return AddImageEntry(filename, LantavoTagType.User, 0, true);
                }

                var absoluteFileNameSystem = Path.Combine(_resourceImageSystemAbsoluteFolder, filename);
                if (string.Equals(absoluteFileName, absoluteFileNameSystem, StringComparison.OrdinalIgnoreCase))
                {
                    return AddImageEntry(filename, LantavoTagType.System, 0, true);
                }

                LantavoTracer.TraceWarning("Image {0} could not be added to list! Wrong path.", absoluteFileName);
                return false;
            }
            finally
            {
                ReaderWriterLock.ExitWriteLock();
            }
        }

        private void InitUserList()
        {
            InitList(LantavoTagType.User, true);
        }

        private void InitList(LantavoTagType tagType, bool autoId)
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException("{0} not yet created".ExceptionFormat("SystemUserList"));
            }

            // An unknown tag type maps to an empty folder, so nothing is scanned for it.
            var folder = tagType switch
            {
                LantavoTagType.System => _resourceImageSystemAbsoluteFolder,
                LantavoTagType.User => _resourceImageUserAbsoluteFolder,
                _ => string.Empty,
            };

            if (!string.IsNullOrWhiteSpace(folder))
            {
                if (Directory.Exists(folder))
                {
                    var filenames = Directory.EnumerateFiles(folder);
                    var next = 1;
                    foreach (var fullfilename in filenames)
                    {
                        var filename = Path.GetFileName(fullfilename);
                        // The counter advances only on success, so System ids stay consecutive
                        // among added files. For example, files a (valid), b (unreadable) and c
                        // (valid) get ids 1 and 2. With autoId the id passed is always 0.
                        if (AddImageEntry(filename, tagType, autoId ? 0 : next, false))
                        {
                            next++;
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Image {0} could not be added to list!", fullfilename);
                        }
                    }
                }
            }
        }

        private bool AddImageEntry(string fileName, LantavoTagType tagType, int id, bool usePresetManager)
        {
            var result = false;
            var subfolder = tagType switch
            {
                LantavoTagType.System => SystemSubfolder,
                LantavoTagType.User => UserSubfolder,
                _ => string.Empty,
            };
            // For an unknown tag type the subfolder is empty and the file is looked up directly
            // under the Image folder.
            var absoluteFileName = Path.Combine(_resourceImageAbsoluteFolder, subfolder, fileName);
            if (File.Exists(absoluteFileName) && GetImageInfo(absoluteFileName, out var width, out var height))
            {
                LantavoImageEntry item = null;
                LantavoImageEntry imageEntry = new LantavoImageEntry()
                {
                    Id = id,
                    DisplayName = fileName,
                    IsActive = true,
                    TagType = tagType,
                    RelativeFileName = Path.Combine(subfolder, fileName),
                    ImageWidth = width,
                    ImageHeight = height
                };

                // Before initialization, no existing entry is looked up and item stays null, so
                // every valid file takes the add branch.
                if (Initialized)
                {
                    // Duplicates are matched on DisplayName, which is just the file name. A System
                    // and a User file with the same name therefore count as the same entry.
                    item = ListOfEntries.FirstOrDefault((LantavoImageEntry item) => string.Equals(imageEntry.DisplayName, item.DisplayName, StringComparison.OrdinalIgnoreCase));
                }

                // There are three outcomes. An unknown name is added. A hidden entry with that
                // name is revived with the new image data. A visible entry is left unchanged, the
                // result stays false, and a warning is logged only if its content differs.
                if (item == null)
                {
                    if (usePresetManager)
                    {
                        var computed = AddUpdatePresets(new List<LantavoImageEntry>() { imageEntry });
                        // Success is read from the first tuple that AddUpdatePresets returns for
                        // the single-item list.
                        result = computed != null && computed.First().successful;
                    }
                    else
                    {
                        result = SystemUserList.AddListEntry(imageEntry);
                    }
                }
                else if (!item.IsVisible)
                {
                    if (usePresetManager)
                    {
                        var computed = AddUpdatePresets(new List<LantavoImageEntry>() { imageEntry });
                        result = computed != null && computed.First().successful;
                    }
                    else
                    {
                        item.CopyContentFrom(imageEntry, true);
                        item.IsVisible = true;
                        result = true;
                    }
                }
                else
                {
                    if (!item.ContentEquals(imageEntry))
                    {
                        LantavoTracer.TraceWarning("Image list-entry with same DisplayName {0} does not match image info!", imageEntry.DisplayName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks every visible entry and compares the image on disk with the stored dimensions. It
        /// returns false if any entry's file is missing or unreadable; a size mismatch alone does
        /// not make it return false.
        /// </summary>
        private bool CheckList()
        {
            var res = true;
            if (SystemUserList == null)
            {
                throw new InvalidOperationException("{0} not yet created".ExceptionFormat("SystemUserList"));
            }

            if (Directory.Exists(_resourceImageAbsoluteFolder))
            {
                foreach (var listobj in ListOfEntries)
                {
                    if (listobj.IsVisible)
                    {
                        var absoluteFileName = Path.Combine(_resourceImageAbsoluteFolder, listobj.RelativeFileName);
                        if (File.Exists(absoluteFileName) && GetImageInfo(absoluteFileName, out var width, out var height))
                        {
                            // The dimensions are compared as exact doubles. Any change in pixel
                            // size or resolution therefore counts as a mismatch.
                            if ((listobj.ImageWidth != width) || (listobj.ImageHeight != height))
                            {
                                // Only User entries are corrected in the list. System entries with
                                // wrong sizes are only logged.
                                if (listobj.TagType == LantavoTagType.User)
                                {
                                    LantavoTracer.TraceWarning("Image entry {0} has different width (expected: {1}, image:{2}) and height (expected: {3}, image:{4})! The image list entry will be updated.", absoluteFileName, listobj.ImageWidth, width, listobj.ImageHeight, height);
                                    // The update goes through a copy passed to UpdateListEntry,
                                    // not by editing the listed object, while ListOfEntries is
                                    // being enumerated.
                                    var copy = new LantavoImageEntry(listobj)
                                    {
                                        ImageWidth = width,
                                        ImageHeight = height
                                    };

                                    SystemUserList.UpdateListEntry(copy);
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Image entry {0} has different width (expected: {1}, image:{2}) and height (expected: {3}, image:{4})!", absoluteFileName, listobj.ImageWidth, width, listobj.ImageHeight, height);
                                }
                            }
                        }
                        else
                        {
                            if (listobj.TagType == LantavoTagType.User)
                            {
                                LantavoTracer.TraceWarning("Image entry {0} not found or has unknown/invalid format! The image entry will be marked as deleted.", absoluteFileName);
                                // A User entry whose file is gone is hidden rather than removed,
                                // so a later AddImageEntry for the same name can revive it.
                                var copy = new LantavoImageEntry(listobj)
                                {
                                    IsVisible = false
                                };
                                SystemUserList.UpdateListEntry(copy);
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Image entry {0} not found or has unknown/invalid format!", absoluteFileName);
                            }

                            res = false;
                        }
                    }
                }
            }

            return res;
        }

        /// <inheritdoc cref="ILantavoPresetManager{T}.AddUpdatePresets"/>
        public override IEnumerable<(string name, int index, bool successful)> AddUpdatePresets(IEnumerable<LantavoImageEntry> entries)
        {
            // The base save runs first. Files are then deleted for every input entry marked not
            // visible, whatever success the base reported for that entry.
            var res = base.AddUpdatePresets(entries);

            DeleteImagesOfDeletedImageEntries(entries);

            return res;
        }

        /// <inheritdoc cref="ILantavoPresetManager{T}.AddUpdatePreset"/>
        public override LantavoImageEntry AddUpdatePreset(LantavoImageEntry preset)
        {
            var res = base.AddUpdatePreset(preset);

            // The single preset is wrapped in a list so it shares the same deletion logic as the
            // bulk overload.
            DeleteImagesOfDeletedImageEntries(new List<LantavoImageEntry>() { preset });

            return res;
        }

        private void DeleteImagesOfDeletedImageEntries(IEnumerable<LantavoImageEntry> entries)
        {
            if (entries != null)
            {
                var deletedEntries = entries.Where(x => !x.IsVisible);
                foreach (var item in deletedEntries)
                {
                    // GetFullPath resolves ".." segments before the prefix check, so a relative
                    // name such as "User\..\..\x.png" is tested by where it actually points.
                    var fullFileName = Path.GetFullPath(ResolveImagePath(item.RelativeFileName));
                    // The root is normalized to end in exactly one separator. This way a sibling
                    // such as "...\Image2\x.png" does not pass the prefix test for "...\Image\".
                    var imageRootFolder = Path.GetFullPath(_resourceImageAbsoluteFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!fullFileName.StartsWith(imageRootFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        LantavoTracer.TraceWarning("Image {0} could not be deleted! Wrong path.", fullFileName);
                        continue;
                    }

                    try
                    {
                        // A LantavoOperationFailedException for one file is traced and the loop
                        // continues with the next entry. Any other exception type propagates to
                        // the caller.
                        LantavoNewTools.SecureOrNormalDeleteFile(fullFileName, false);
                    }
                    catch (LantavoOperationFailedException ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }
            }
        }
    }
}
