/*
 * Builds a template job tree (file, page, area, panel, object) and fills its single area with
 * defaults taken from the injected providers. For each preset category it uses the first active
 * entry that passes IsPublicVisibleActive, and DefaultPresets returns those same entries.
 * CreateJobFileStructureForTemplate wraps CreateJobPageStructureForTemplate, which builds the area
 * through private helpers in a fixed order: panel width, print quality and default target, then
 * scaling and placement. Each provider field is read through a null check, so a missing provider
 * leaves that setting as constructed. The static ApplyDefaultTargetToJobArea picks the target,
 * media and print mode, and throws when no host printer or media subset is found.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;

namespace De.Lantavo.Server.Logic {
    /// <summary>
    /// Class providing functionality to create job structures. (This class could be static, but to enable
    /// dependency injection it is not.)
    /// </summary>
    public class LantavoJobItemHelper
    {
        /// <summary>
        /// Supplies HostPrinter, which gives the panel width and the target, media and print mode
        /// chosen for new areas.
        /// </summary>
        private readonly ILantavoTargetProvider _targetProvider;
        private readonly ILantavoMediaInfoSubsetProvider _mediaProvider;
        private readonly ILantavoPageSizeProvider _pageSizeProvider;
        private readonly ILantavoColorProfileProvider _colorProfileProvider;
        /// <summary>
        /// Each list provider below is only ever asked for its first active, publicly visible
        /// entry.
        /// </summary>
        private readonly ILantavoListEntryProvider<LantavoPrintQualityPreset> _printQualityPresetProvider;
        private readonly ILantavoListEntryProvider<LantavoHpglPreset> _hpglPresetProvider;
        private readonly ILantavoListEntryProvider<LantavoPsPreset> _postscriptPresetProvider;
        private readonly ILantavoListEntryProvider<LantavoStampPreset> _stampPresetProvider;
        private readonly ILantavoListEntryProvider<LantavoFoldingPreset> _foldingPresetProvider;
        private readonly ILantavoListEntryProvider<LantavoTechnicalLabelPreset> _technicalLabelPresetProvider;

        /// <summary>
        /// Constructs a job helper object.
        /// </summary>
        /// <param name="mediaProvider">Media subset provider.</param>
        /// <param name="targetProvider">Provider containing a target which is used as host printer for templates.</param>
        /// <param name="pageSizeProvider">Page size provider.</param>
        /// <param name="colorProfileProvider">Color-profile provider.</param>
        /// <param name="printQualityPresetProvider">Print-quality provider.</param>
        /// <param name="hpglPresetProvider">HPGL-preset provider.</param>
        /// <param name="postscriptPresetProvider">Postscript-preset provider.</param>
        /// <param name="stampPresetProvider">Stamp-preset provider.</param>
        /// <param name="foldingPresetProvider">Folding-preset provider.</param>
        /// <param name="technicalLabelPresetProvider">Technical-label provider.</param>
        [Inject]
        public LantavoJobItemHelper(ILantavoMediaInfoSubsetProvider mediaProvider,
            ILantavoTargetProvider targetProvider,
            ILantavoPageSizeProvider pageSizeProvider,
            ILantavoColorProfileProvider colorProfileProvider,
            ILantavoListEntryProvider<LantavoPrintQualityPreset> printQualityPresetProvider,
            ILantavoListEntryProvider<LantavoHpglPreset> hpglPresetProvider,
            ILantavoListEntryProvider<LantavoPsPreset> postscriptPresetProvider,
            ILantavoListEntryProvider<LantavoStampPreset> stampPresetProvider,
            ILantavoListEntryProvider<LantavoFoldingPreset> foldingPresetProvider,
            ILantavoListEntryProvider<LantavoTechnicalLabelPreset> technicalLabelPresetProvider)
        {
            // Arguments are stored without null checks, and any provider may be null because every
            // consumer guards its access.
            _mediaProvider = mediaProvider;
            _targetProvider = targetProvider;
            _pageSizeProvider = pageSizeProvider;
            _colorProfileProvider = colorProfileProvider;
            _printQualityPresetProvider = printQualityPresetProvider;
            _hpglPresetProvider = hpglPresetProvider;
            _postscriptPresetProvider = postscriptPresetProvider;
            _stampPresetProvider = stampPresetProvider;
            _foldingPresetProvider = foldingPresetProvider;
            _technicalLabelPresetProvider = technicalLabelPresetProvider;
        }

        #region Jobs for templates

        /// <summary>
        /// Returns the default presets.
        /// </summary>
        /// <returns>A collection of default presets.</returns>
        public IEnumerable<ILantavoListEntry> DefaultPresets() {
            // Collects up to six entries in a fixed order: HPGL, print quality, page size,
            // PostScript, stamp, folding; categories without a qualifying entry are left out, so
            // the list can be empty.
            var list = new List<ILantavoListEntry>();

            // The null-conditional turns a null provider into a null preset, and FirstOrDefault
            // does the same when no entry qualifies, so both cases skip the Add.
            ILantavoListEntry preset = _hpglPresetProvider?.ActiveListEntries
                .FirstOrDefault(x => x.IsPublicVisibleActive());

            if (preset != null) {
                list.Add(preset);
            }

            preset = _printQualityPresetProvider?.ActiveListEntries
                .FirstOrDefault(x => x.IsPublicVisibleActive());

            if (preset != null) {
                list.Add(preset);
            }

            // Page sizes come through PageSizeHelperProvider; only the outer provider is
            // null-checked here.
            preset = _pageSizeProvider?.PageSizeHelperProvider.ActiveListEntries
                .FirstOrDefault(x => x.IsPublicVisibleActive());

            if (preset != null) {
                list.Add(preset);
            }

            preset = _postscriptPresetProvider?.ActiveListEntries
                .FirstOrDefault(x => x.IsPublicVisibleActive());

            if (preset != null) {
                list.Add(preset);
            }
            
            preset = _stampPresetProvider?.ActiveListEntries
                .FirstOrDefault(x => x.IsPublicVisibleActive());

            if (preset != null) {
                list.Add(preset);
            }

            preset = _foldingPresetProvider?.ActiveListEntries
                .FirstOrDefault(x => x.IsPublicVisibleActive());

            if (preset != null) {
                list.Add(preset);
            }

            return list;
        }

        /// <summary>
        /// Constructs a new job file instance initialized with one page: <see cref="CreateJobPageStructureForTemplate"/>.
        /// </summary>
        /// <param name="isColor">Color(<c>true</c>) or monochrome(<c>false</c>) template.</param>
        /// <returns>The new job-file instance.</returns>
        public LantavoJobFile CreateJobFileStructureForTemplate(bool isColor) {
            // Names and fingerprint are set to empty strings rather than null, and FileDetail is
            // null because a template has no source file.
            var jobFile = new LantavoJobFile {
                DisplayName = string.Empty,
                OriginalFileName = string.Empty,
                FileDetail = null,
                FileFingerprint = string.Empty
            };

            // The file gets exactly one page, built the same way as a standalone template page.
            var jobPage = CreateJobPageStructureForTemplate(isColor);
            jobFile.JobPages.Add(jobPage);

            return jobFile;
        }

        /// <summary>
        /// Constructs a new job page instance initialized with an initial structure:
        /// <list type="number">
        /// <item><description>
        /// A single job area is created as child of the job page.
        /// </description></item>
        /// <item><description>
        /// A single job panel is created as child of the job area created in the previous step.
        /// </description></item>
        /// <item><description>
        /// A single job object is created as child of the job panel created in the previous step.
        /// </description></item>
        /// </list>
        /// </summary>
        /// <param name="isColor">Color(<c>true</c>) or monochrome(<c>false</c>) template.</param>
        /// <returns>The new job-page instance.</returns>
        public LantavoJobPage CreateJobPageStructureForTemplate(bool isColor) {
            var jobPage = new LantavoJobPage {
                Title = string.Empty,
                PageIndex = 0
            };

            // Display numbers are one-based: PageIndex 0 gives DisplayNumber 1 and the name "Page
            // 1".
            jobPage.DisplayNumber = jobPage.PageIndex + 1;
            jobPage.DisplayName = LantavoNewToolsPortable.InvariantFormat("Page {0}", jobPage.DisplayNumber);

            // The area is built first, and building it can throw InvalidOperationException from
            // the default-target lookup, in which case no page is returned.
            var jobArea = CreateJobPageStructureForTemplateCreateJobArea(isColor);

            var jobPanel = new LantavoJobPanel {
                DisplayNumber = 1,
                Copies = 1
            };

            jobPanel.DisplayName = LantavoNewToolsPortable.InvariantFormat("Panel {0}", jobPanel.DisplayNumber);
            // Uses the same rectangle values as the area (origin 0,0, size 1 by 1).
            jobPanel.Rectangle.Position.Left = 0.0;
            jobPanel.Rectangle.Position.Top = 0.0;
            jobPanel.Rectangle.Size.Width = 1.0;
            jobPanel.Rectangle.Size.Height = 1.0;

            // The only object is numbered set 0 and copy 0, matching the panel's single copy.
            var jobObject = LantavoJobItemHelperStatic.ConstructOneJobObject();
            jobObject.SetNumber = 0;
            jobObject.CopyNumber = 0;

            // All three links are made before returning, so the order of these Add calls does not
            // change the resulting tree.
            jobPanel.JobObjects.Add(jobObject);
            jobPage.JobAreas.Add(jobArea);
            jobArea.JobPanels.Add(jobPanel);

            return jobPage;
        }

        /// <summary>
        /// Starts each setting group either from a fresh object or from the first qualifying
        /// preset, then fixes panel, nesting, feeder and orientation values.
        /// </summary>
        private LantavoJobArea CreateJobPageStructureForTemplateCreateJobArea(bool isColor) {
            var jobArea = new LantavoJobArea {
                DisplayNumber = 1
            };

            jobArea.DisplayName = LantavoNewToolsPortable.InvariantFormat("Area {0}", jobArea.DisplayNumber);
            jobArea.Rectangle.Position.Left = 0.0;
            jobArea.Rectangle.Position.Top = 0.0;
            jobArea.Rectangle.Size.Width = 1.0;
            jobArea.Rectangle.Size.Height = 1.0;

            // HPGL setting and user SID
            jobArea.HpglSetting = new LantavoHpglSetting();
            // HpglSetting is created even when no preset qualifies, so it is never null
            // afterwards; with a preset, its content is copied in and its UserSid records where it
            // came from.
            var preset = _hpglPresetProvider?.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());

            if (preset != null) {
                jobArea.HpglSetting.CopyContentFrom(preset.Setting);
                jobArea.HpglPresetUserSid = preset.UserSid;
            }

            // PS setting and user SID
            jobArea.PsSetting = new LantavoPsSetting();
            // Same pattern as HPGL, but the PostScript setting uses CopyContent instead of
            // CopyContentFrom.
            var psPreset = _postscriptPresetProvider?.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());

            if (psPreset != null) {
                jobArea.PsSetting.CopyContent(psPreset.Setting);
                jobArea.PsPresetUserSid = psPreset.UserSid;
            }

            // stamp settings
            var stampPreset = _stampPresetProvider?.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());

            // Stamp and folding store only the preset Id and copy no setting content.
            if (stampPreset != null) {
                jobArea.StampId = stampPreset.Id;
            }

            // folding settings
            var foldingPreset = _foldingPresetProvider?.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());
            if (foldingPreset != null) {
                jobArea.Finishing.FoldingId = foldingPreset.Id;
            }

            // exit tray settings
            jobArea.Finishing.ExitTray = LantavoExitTrayLocation.Throw;

            // technical labels
            var technicalLabelPreset = _technicalLabelPresetProvider?.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());
            if (technicalLabelPreset != null) {
                // The technical label takes Position and LabelFields from the preset one by one,
                // plus the preset's UserSid.
                jobArea.TechnicalLabel.Position = technicalLabelPreset.Setting.Position;
                jobArea.TechnicalLabel.LabelFields = technicalLabelPreset.Setting.LabelFields;
                jobArea.TechnicalLabelPresetUserSid = technicalLabelPreset.UserSid;
            }

            // The area is split into exactly one manual horizontal panel, whose width is set next
            // from the host printer.
            jobArea.PanelSetting.HorizontalPanelMode = LantavoPanelMode.Manual;
            jobArea.PanelSetting.HorizontalCount = 1;

            CreateJobPageStructureForTemplateCreateJobAreaPanelWidth(jobArea);

            // Nesting is disabled for template areas.
            jobArea.PrintSetting.NestingMode = LantavoNestMode.Disabled;

            // This step also assigns target, media and print mode and may throw, so it runs before
            // scaling and placement and can abort building the area.
            CreateJobPageStructureForTemplateCreateJobAreaPrintQualityPreset(isColor, jobArea);

            CreateJobPageStructureForTemplateCreateJobAreaScalingPlacement(jobArea);

            jobArea.RequestedFeederType = LantavoFeederType.Collate;
            jobArea.RequestedFeederMediaSizeId = -1;
            jobArea.UseDefaultMedia = true;
            jobArea.IgnoreWastage = false;
            jobArea.ImageEnhancement = -1;
            jobArea.UserRotation = LantavoRotation.Rot0;
            jobArea.Mirroring = LantavoMirroring.Normal;
            return jobArea;
        }

        /// <summary>
        /// Takes the panel width from the X of the host printer's MaximumSize; without a target
        /// provider or printer, PanelWidth stays as the area constructed it.
        /// </summary>
        private void CreateJobPageStructureForTemplateCreateJobAreaPanelWidth(LantavoJobArea jobArea) {
            var printer = _targetProvider?.HostPrinter;
            if (printer != null) {
                jobArea.PanelSetting.PanelWidth = printer.MaximumSize.X;
            }
        }

        /// <summary>
        /// Both scaling and placement are initialized from the same page size Id, so they start out
        /// consistent with each other.
        /// </summary>
        private void CreateJobPageStructureForTemplateCreateJobAreaScalingPlacement(LantavoJobArea jobArea) {
            var pageSize = _pageSizeProvider?.PageSizeHelperProvider.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());
            // Falls back to Id 0 when there is no page-size provider or no qualifying entry.
            var pageSizeId = pageSize?.Id ?? 0;

            jobArea.ScalingSetting.Initialize(pageSizeId);
            jobArea.PlacementSetting.Initialize(pageSizeId);

            // Effective scaling is set to 1.0, and the preset user SID is the string "-1", not a
            // number.
            jobArea.EffectiveScalingPlacement.ScalingFactor = 1.0;
            jobArea.ScalingPlacementPresetUserSid = "-1";
        }

        /// <summary>
        /// Sets the print-quality setting from a preset or from the built-in default, then hands
        /// the preset's print-mode tag to the default-target logic.
        /// </summary>
        private void CreateJobPageStructureForTemplateCreateJobAreaPrintQualityPreset(bool isColor, LantavoJobArea jobArea) {

            var preset = _printQualityPresetProvider?.ActiveListEntries.FirstOrDefault(
                x => x.IsPublicVisibleActive());

            // CreateFilters runs before the preset is applied, and the fallback also calls it, so
            // both branches leave the setting with its filters created.
            if (preset != null) {
                jobArea.PrintQualitySetting = new LantavoPrintQualitySetting();
                jobArea.PrintQualitySetting.CreateFilters();
                preset.ApplySettingTo(jobArea.PrintQualitySetting);
            } else {
                jobArea.PrintQualitySetting = CreateDefaultPrintQualitySetting();
            }

            // Without a preset the tag is -1, so ApplyDefaultTargetToJobArea matches a print mode
            // only if one carries tag -1 with a valid tag type, and otherwise takes the first.
            var tagId = preset?.PrintModeTagId ?? -1;

            // Set default target
            if (_targetProvider != null && _mediaProvider != null) {
                // Skipped when either provider is null, leaving TargetId and the media and
                // print-mode identifiers as constructed; exceptions from the call are not caught.
                ApplyDefaultTargetToJobArea(_targetProvider, _mediaProvider,
                    jobArea, tagId, isColor);
            }
        }

        /// <summary>
        /// Applies the default target to the given job area and sets target, media and print mode identifier.
        /// </summary>
        /// <param name="targetProvider">Should give access to the default printer.</param>
        /// <param name="mediaProvider">Should provide the media info.</param>
        /// <param name="jobArea">Job area to update.</param>
        /// <param name="printModeTagId">Preferred print-mode tag ID.</param>
        /// <param name="isColor">Monochrome(<c><see langword="false"/></c>) or color(<c><see langword="true"/></c>) mode.</param>
        public static void ApplyDefaultTargetToJobArea(ILantavoTargetProvider targetProvider, ILantavoMediaInfoSubsetProvider mediaProvider,
            LantavoJobArea jobArea, int printModeTagId, bool isColor) {
            // Unlike the instance helpers, this static method requires every argument and rejects
            // null with ArgumentNullException.
            if (targetProvider == null) {
                throw new ArgumentNullException(nameof(targetProvider));
            }

            if (mediaProvider == null) {
                throw new ArgumentNullException(nameof(mediaProvider));
            }

            if (jobArea == null) {
                throw new ArgumentNullException(nameof(jobArea));
            }

            // get default printer
            var defaultPrinter = targetProvider.HostPrinter;
            // The error is both traced and thrown with the same text.
            if (defaultPrinter == null) {
                LantavoTracer.TraceError("No installed printer found.");
                throw new InvalidOperationException("No installed printer found.");
            }

           
                // get default media ID
                var defaultMediaId = isColor ? defaultPrinter.DefaultColorMediaId : defaultPrinter.DefaultMonoMediaId;

                // get matching media info subset
                var mediaInfoSubsetList = mediaProvider.GetMediaInfoSubsetsForTarget(defaultPrinter.Id);

                // Media choice falls back in three steps: the subset whose MediaId equals the
                // printer's default color or mono media, then the first loaded subset with a media
                // type, then any subset with a media type. Example: if the default media is absent
                // and no subset is loaded, the first subset with a MediaType wins. A null list
                // leads to the exception below.
                LantavoMediaInfoSubset mediaInfoSubset = null;
                if (mediaInfoSubsetList != null) {
                    mediaInfoSubset = mediaInfoSubsetList.FirstOrDefault(x => x.Identifier.MediaId == defaultMediaId);
                    if (mediaInfoSubset == null) {
                        mediaInfoSubset = mediaInfoSubsetList.FirstOrDefault(x => x.IsLoaded && x.MediaType != null);
                    }

                    if (mediaInfoSubset == null) {
                        mediaInfoSubset = mediaInfoSubsetList.FirstOrDefault(x => x.MediaType != null);
                    }
                }

                // Prefers the print mode whose TagId equals printModeTagId and whose tag type is
                // not Invalid; otherwise First() takes the first mode, which throws
                // InvalidOperationException if the subset has no print modes.
                if (mediaInfoSubset != null) {
                    // get recommended print mode
                    var printModeSubset = mediaInfoSubset.PrintModeSubsets.FirstOrDefault(
                            x => x.Identifier.TagId == printModeTagId &&
                                 x.Identifier.TagType != LantavoTagType.Invalid) ??
                        mediaInfoSubset.PrintModeSubsets.First();

                    // update target, media and print mode in job area
                    jobArea.TargetId = defaultPrinter.Id;
                    // The job area's existing identifier objects are updated in place from the
                    // chosen subsets, not replaced.
                    jobArea.MediaIdentifier.UpdateFrom(mediaInfoSubset.Identifier);
                    jobArea.PrintModeIdentifier.UpdateFrom(printModeSubset.Identifier);
                } else {
                    // The logged count is 0 when the subset list itself is null.
                    LantavoTracer.TraceError("No media info subset found for target ID: '{0}', media ID: '{1}', available media count: '{2}'.",
                        defaultPrinter.Id, defaultMediaId, mediaInfoSubsetList?.Count ?? 0);
                    throw new InvalidOperationException("No media info subset found.");
                }
        }

        /// <summary>
        /// Creates a print-quality setting without any preset.
        /// </summary>
        /// <returns>Returns a new setting containing the default values.</returns>
        private LantavoPrintQualitySetting CreateDefaultPrintQualitySetting() {
            // Fallback used when no print-quality preset qualifies: color mode, color management
            // off, color rendering intent. ColorMode is Color even for monochrome templates, since
            // isColor is not passed in here.
            var setting = new LantavoPrintQualitySetting {
                ColorMode = LantavoColorMode.Color,
                ColorManagementColorSpace = LantavoColorManagementColorSpace.Off
            };

            // Filters are created before IccSetting is written, as in the preset branch.
            setting.CreateFilters();

            setting.IccSetting.RenderingIntent = LantavoRenderingIntent.Color;
            
            // Each ICC profile Id is the Id of the first active color profile whose input color
            // space matches, and -1 when the provider is null or none matches. Example: if only an
            // RGB profile with Id 5 is active, the RGB Id becomes 5 and the CMYK, Lab and gray Ids
            // become -1.
            setting.IccSetting.RgbInputProfileId =
                _colorProfileProvider?.ActiveListEntries
                    .FirstOrDefault(colorProfileItem =>
                        colorProfileItem.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Rgb)
                    ?.Id ?? -1;

            setting.IccSetting.CmykInputProfileId =
                _colorProfileProvider?.ActiveListEntries
                    .FirstOrDefault(colorProfileItem =>
                        colorProfileItem.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Cmyk)
                    ?.Id ?? -1;

            setting.IccSetting.LabProfileId =
                _colorProfileProvider?.ActiveListEntries
                    .FirstOrDefault(colorProfileItem =>
                        colorProfileItem.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Lab)
                    ?.Id ?? -1;

            setting.IccSetting.GreyProfileId =
                _colorProfileProvider?.ActiveListEntries
                    .FirstOrDefault(colorProfileItem =>
                        colorProfileItem.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Gray)
                    ?.Id ?? -1;
            return setting;
        }
        #endregion
    }
}
