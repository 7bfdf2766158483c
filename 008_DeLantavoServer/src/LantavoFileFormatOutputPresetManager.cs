/*
 * Builds the five built-in file format output presets (JPEG, TIFF, TIFF RLE, PDF and PDF/A) and
 * adds them to the SystemUserList held by the base preset manager. The constructor hands the base
 * a change kind, an XML file name, the session and setting managers and a true flag.
 * InitSystemList needs SystemUserList to exist already and throws otherwise. Each preset follows
 * the same steps: fill a setting object with an image format, per-mode compression and
 * ConfirmOnSubmission flags, then wrap it in a preset with a fixed id, active state, SYSTEM tag
 * and icon, and add the entry returned by SetLocalizedDisplayName.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Our preset manager for <see cref="LantavoFileFormatOutputPreset" /> entities.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    public class LantavoFileFormatOutputPresetManager : LantavoPresetManager<LantavoFileFormatOutputPreset>,
        ILantavoListEntryProvider<LantavoFileFormatOutputPreset>
    {
        // Predefined preset ids
        private const int JPEG_PRESET_ID = 1;
        /// <summary>
        /// Each of these five ids is assigned to exactly one preset in InitSystemList, so they must
        /// stay distinct. TIFF and TIFF RLE share the same format and icon, and the id is what
        /// separates them.
        /// </summary>
        private const int TIFF_PRESET_ID = 2;
        private const int TIFF_RLE_PRESET_ID = 3;
        private const int PDF_PRESET_ID = 4;
        private const int PDFA_PRESET_ID = 5;
         
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFileFormatOutputPresetManager" /> class.
        /// </summary>
        /// <param name="sessionManager">
        /// The session manager.
        /// </param>
        /// <param name="settingManager">
        /// The settings manager.
        /// </param>
        [Inject]
        public LantavoFileFormatOutputPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(
                  LantavoChanges.FILE_FORMAT_PRESET, "file_format_output_presets.xml", sessionManager, settingManager, true)
        {
        }

        /// <summary>
        /// Inits system list.
        /// </summary>
        protected override void InitSystemList()
        {
            // Every preset is added to SystemUserList, so a null list means there is nowhere to
            // put them. The method throws instead of skipping, so an ordering problem is not
            // hidden.
            if (SystemUserList == null)
            {
                // nameof keeps the message correct if the property is renamed.
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
            }

            // JPEG
            var settingsJpeg = new LantavoFileFormatOutputSetting();
            // JPEG uses no compression method for mono, and HighQuality with Value 80 for gray and
            // color. Value is set only next to HighQuality, as in the PDF and PDF/A presets. The
            // LZW, Group4 and RLE entries get no Value.
            settingsJpeg.ImageDataFormat = LantavoImageDataOutputFormat.JPEG;
            settingsJpeg.FileCompressionMono.Method = LantavoFileCompressionMethod.None;
            settingsJpeg.FileCompressionGray.Method = LantavoFileCompressionMethod.HighQuality;
            settingsJpeg.FileCompressionColor.Method = LantavoFileCompressionMethod.HighQuality;
            settingsJpeg.FileCompressionGray.Value = 80;
            settingsJpeg.FileCompressionColor.Value = 80;

            // The JPEG preset sets ConfirmOnSubmission only on the three compression settings. It
            // does not touch any metadata field, unlike the TIFF and PDF presets.
            settingsJpeg.FileCompressionMono.ConfirmOnSubmission = false;
            settingsJpeg.FileCompressionGray.ConfirmOnSubmission = false;
            settingsJpeg.FileCompressionColor.ConfirmOnSubmission = false;

            // The setting object goes in through the constructor. Id, IsActive, TagType and
            // IconKey are then set on the preset itself.
            var presetJpeg = new LantavoFileFormatOutputPreset(settingsJpeg);
            presetJpeg.Id = JPEG_PRESET_ID;
            presetJpeg.IsActive = true;
            presetJpeg.TagType = LantavoTagType.SYSTEM;
            presetJpeg.IconKey = LantavoOutputFileTypeIconKey.JPEG;

            // SetLocalizedDisplayName takes a resource key and a plain name. Its return value, not
            // presetJpeg, is what gets added to the list, so every preset below follows the same
            // two-step pattern.
            var jpegSys = presetJpeg.SetLocalizedDisplayName("FileFormatPreset_JPEG_Name", "JPEG");
            SystemUserList.AddListEntry(jpegSys);

            // TIFF
            var settingsTiff = new LantavoFileFormatOutputSetting();
            // Plain TIFF uses Group4 for mono and LZW for gray and color.
            settingsTiff.ImageDataFormat = LantavoImageDataOutputFormat.TIFF;
            settingsTiff.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
            settingsTiff.FileCompressionGray.Method = LantavoFileCompressionMethod.LZW;
            settingsTiff.FileCompressionColor.Method = LantavoFileCompressionMethod.LZW;
            settingsTiff.FileCompressionMono.ConfirmOnSubmission = false;
            settingsTiff.FileCompressionGray.ConfirmOnSubmission = false;
            settingsTiff.FileCompressionColor.ConfirmOnSubmission = false;
            // The five TIFF metadata fields get ConfirmOnSubmission true and an empty Value, while
            // the compression settings above stay false.
            settingsTiff.Title.ConfirmOnSubmission = true;
            settingsTiff.Author.ConfirmOnSubmission = true;
            settingsTiff.Subject.ConfirmOnSubmission = true;
            settingsTiff.Comment.ConfirmOnSubmission = true;
            settingsTiff.Copyright.ConfirmOnSubmission = true;
            settingsTiff.Title.Value = String.Empty;
            settingsTiff.Author.Value = String.Empty;
            settingsTiff.Subject.Value = String.Empty;
            settingsTiff.Comment.Value = String.Empty;
            settingsTiff.Copyright.Value = String.Empty;

            var presetTiff = new LantavoFileFormatOutputPreset(settingsTiff);
            presetTiff.Id = TIFF_PRESET_ID;
            presetTiff.IsActive = true;
            presetTiff.TagType = LantavoTagType.SYSTEM;
            presetTiff.IconKey = LantavoOutputFileTypeIconKey.TIFF;
            
            var tiffSys = presetTiff.SetLocalizedDisplayName("FileFormatPreset_TIFF_Name", "TIFF");
            SystemUserList.AddListEntry(tiffSys);

            // TIFF RLE
            var settingsTiffRle = new LantavoFileFormatOutputSetting();
            // TIFF RLE keeps the TIFF image format but uses RLE in all three color modes. Its
            // metadata handling is identical to the plain TIFF preset.
            settingsTiffRle.ImageDataFormat = LantavoImageDataOutputFormat.TIFF;
            settingsTiffRle.FileCompressionMono.Method = LantavoFileCompressionMethod.RLE;
            settingsTiffRle.FileCompressionGray.Method = LantavoFileCompressionMethod.RLE;
            settingsTiffRle.FileCompressionColor.Method = LantavoFileCompressionMethod.RLE;
            settingsTiffRle.FileCompressionMono.ConfirmOnSubmission = false;
            settingsTiffRle.FileCompressionGray.ConfirmOnSubmission = false;
            settingsTiffRle.FileCompressionColor.ConfirmOnSubmission = false;
            settingsTiffRle.Title.ConfirmOnSubmission = true;
            settingsTiffRle.Author.ConfirmOnSubmission = true;
            settingsTiffRle.Subject.ConfirmOnSubmission = true;
            settingsTiffRle.Comment.ConfirmOnSubmission = true;
            settingsTiffRle.Copyright.ConfirmOnSubmission = true;
            settingsTiffRle.Title.Value = String.Empty;
            settingsTiffRle.Author.Value = String.Empty;
            settingsTiffRle.Subject.Value = String.Empty;
            settingsTiffRle.Comment.Value = String.Empty;
            settingsTiffRle.Copyright.Value = String.Empty;

            var presetTiffRle = new LantavoFileFormatOutputPreset(settingsTiffRle);
            presetTiffRle.Id = TIFF_RLE_PRESET_ID;
            presetTiffRle.IsActive = true;
            presetTiffRle.TagType = LantavoTagType.SYSTEM;
            // It reuses the TIFF icon, so only the display name and Id distinguish it from the
            // plain TIFF preset.
            presetTiffRle.IconKey = LantavoOutputFileTypeIconKey.TIFF;

            var tiffRleSys = presetTiffRle.SetLocalizedDisplayName("FileFormatPreset_TIFFRLE_Name", "TIFF RLE");
            SystemUserList.AddListEntry(tiffRleSys);

            // PDF
            var settingsPdf = new LantavoFileFormatOutputSetting();
            // PDF compression matches PDF/A: Group4 for mono, and HighQuality with Value 80 for
            // gray and color.
            settingsPdf.ImageDataFormat = LantavoImageDataOutputFormat.PDF;
            settingsPdf.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
            settingsPdf.FileCompressionGray.Method = LantavoFileCompressionMethod.HighQuality;
            settingsPdf.FileCompressionColor.Method = LantavoFileCompressionMethod.HighQuality;
            settingsPdf.FileCompressionGray.Value = 80;
            settingsPdf.FileCompressionColor.Value = 80;

            settingsPdf.FileCompressionMono.ConfirmOnSubmission = false;
            settingsPdf.FileCompressionGray.ConfirmOnSubmission = false;
            settingsPdf.FileCompressionColor.ConfirmOnSubmission = false;
            settingsPdf.Title.ConfirmOnSubmission = true;
            settingsPdf.Author.ConfirmOnSubmission = true;
            settingsPdf.Subject.ConfirmOnSubmission = true;
            settingsPdf.Keywords.ConfirmOnSubmission = true;
            settingsPdf.Title.Value = String.Empty;
            settingsPdf.Author.Value = String.Empty;
            settingsPdf.Subject.Value = String.Empty;
            settingsPdf.Keywords.Value = String.Empty;
            // Only this preset sets ConfirmOnSubmission on the two passwords and the four Allow
            // permission settings. No Value is assigned to any of them here.
            settingsPdf.UserPassword.ConfirmOnSubmission = true;
            settingsPdf.OwnerPassword.ConfirmOnSubmission = true;
            settingsPdf.AllowAnnotationsSignatures.ConfirmOnSubmission = true;
            settingsPdf.AllowGraphicExtraction.ConfirmOnSubmission = true;
            settingsPdf.AllowModification.ConfirmOnSubmission = true;
            settingsPdf.AllowPrinting.ConfirmOnSubmission = true;

            var presetPdf = new LantavoFileFormatOutputPreset(settingsPdf);
            presetPdf.Id = PDF_PRESET_ID;
            presetPdf.IsActive = true;
            presetPdf.TagType = LantavoTagType.SYSTEM;
            presetPdf.IconKey = LantavoOutputFileTypeIconKey.PDF;

           var pdfSys = presetPdf.SetLocalizedDisplayName("FileFormatPreset_PDF_Name", "PDF");
            SystemUserList.AddListEntry(pdfSys);
            
            // PDF/A
            var settingsPdfa = new LantavoFileFormatOutputSetting();
            // PDF/A differs from PDF in the image format, the icon and the display name. It shares
            // the same compression and metadata settings.
            settingsPdfa.ImageDataFormat = LantavoImageDataOutputFormat.PDFA;
            settingsPdfa.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
            settingsPdfa.FileCompressionGray.Method = LantavoFileCompressionMethod.HighQuality;
            settingsPdfa.FileCompressionColor.Method = LantavoFileCompressionMethod.HighQuality;
            settingsPdfa.FileCompressionGray.Value = 80;
            settingsPdfa.FileCompressionColor.Value = 80;

            settingsPdfa.FileCompressionMono.ConfirmOnSubmission = false;
            settingsPdfa.FileCompressionGray.ConfirmOnSubmission = false;
            settingsPdfa.FileCompressionColor.ConfirmOnSubmission = false;
            // These are the same four metadata fields as PDF. The password and permission settings
            // are left as the setting object created them.
            settingsPdfa.Title.ConfirmOnSubmission = true;
            settingsPdfa.Author.ConfirmOnSubmission = true;
            settingsPdfa.Subject.ConfirmOnSubmission = true;
            settingsPdfa.Keywords.ConfirmOnSubmission = true;
            settingsPdfa.Title.Value = String.Empty;
            settingsPdfa.Author.Value = String.Empty;
            settingsPdfa.Subject.Value = String.Empty;
            settingsPdfa.Keywords.Value = String.Empty;

            var presetPdfa = new LantavoFileFormatOutputPreset(settingsPdfa);
            presetPdfa.Id = PDFA_PRESET_ID;
            presetPdfa.IsActive = true;
            presetPdfa.TagType = LantavoTagType.SYSTEM;
            presetPdfa.IconKey = LantavoOutputFileTypeIconKey.PDF_A;

            // The plain name uses a hyphen, "PDF-A", while the code comment and the icon key refer
            // to PDF/A.
            var pdfaSys = presetPdfa.SetLocalizedDisplayName("FileFormatPreset_PDFA_Name", "PDF-A");
            // Entries are added in the order JPEG, TIFF, TIFF RLE, PDF, PDF/A, which is also the
            // order of their ids 1 to 5.
            SystemUserList.AddListEntry(pdfaSys);
        }
    }
}
