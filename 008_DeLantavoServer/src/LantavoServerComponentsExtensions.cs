using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Defines extension methods for server side components.
    /// </summary>
    public static class LantavoServerComponentsExtensions
    {
        public static T SetLocalizedDisplayName<T>(this T instance, string resourceKey, string fallbackDisplayName) where T : ILantavoLocalizedDisplayName
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The lookup uses the invariant culture, and the fallback name is also used when the
            // lookup yields no string.
            var localizedObject = LantavoLocalization.GetLocalizedObject(System.Globalization.CultureInfo.InvariantCulture, resourceKey, fallbackDisplayName) as string;

            // The key is stored alongside the name so the display name can be localized again
            // later.
            instance.LocalizationKey = resourceKey;
            instance.DisplayName = localizedObject ?? fallbackDisplayName;

            return instance;
        }

        /// <summary>
        /// Checks whether or not the printer has suitable state for printing taking only errors, pause state, etc. into account. Actual media size will not be checked.
        /// </summary>
        /// <param name="initialReasons">The job status which should be checked for extension.</param>
        /// <param name="printer">Printer to be checked now.</param>
        /// <param name="changeType">The type of changes of the target.</param>
        /// <returns>The complete set of job status including <paramref name="initialReasons"/> extended by a check of its printability dependend on printer settings.</returns>
        /// <remarks>
        /// The check depends depends on the incoming type of changes. It might only check those parts of the printer object, which have been changed.
        /// </remarks>
        public static LantavoWaitingReasons CheckWaitingReasons(this LantavoWaitingReasons initialReasons, LantavoInstalledPrinter printer, LantavoTargetChangeTypes changeType)
        {
            LantavoWaitingReasons result;

            if (changeType.HasFlag(LantavoTargetChangeTypes.Printer) || changeType.HasFlag(LantavoTargetChangeTypes.PrinterMarginSetting) || changeType.HasFlag(LantavoTargetChangeTypes.AvailableMedia) || changeType.HasFlag(LantavoTargetChangeTypes.JobPanelSetting) || changeType.HasFlag(LantavoTargetChangeTypes.All))
            {
                // Only these change types can alter the printer's own state, so only they re-run
                // the readiness check. For any other change type the incoming reasons pass through
                // unchanged.
                result = initialReasons.CheckIsReadyForPrinting(printer);
                // A disabled printer cannot take any media, so media-related reasons are dropped.
                // Otherwise they would be reported alongside the more basic PrinterDisabled
                // reason.
                if (result.HasFlag(LantavoWaitingReasons.PrinterDisabled))
                {
                    result = result & ~(LantavoWaitingReasons.MediaMissing | LantavoWaitingReasons.NoMatchingMediaFound | LantavoWaitingReasons.WaitForOtherJob);
                }
            }
            else
            {
                result = initialReasons;
            }

            // Each block below clears the reasons that depend on the changed part of the target.
            // The caller re-derives them with CheckIsPrintable; until then the job is not held
            // back by a reason that may no longer apply.
            if (changeType.HasFlag(LantavoTargetChangeTypes.HostPrinterSetting))
            {
                result = result & ~(LantavoWaitingReasons.WaitForOtherJob | LantavoWaitingReasons.MediaMissing);
            }

            if (changeType.HasFlag(LantavoTargetChangeTypes.Feeder))
            {
                result = result & ~(LantavoWaitingReasons.NoMatchingMediaFound | LantavoWaitingReasons.WaitForOtherJob);
            }

            if (changeType.HasFlag(LantavoTargetChangeTypes.Folder))
            {
                result = result & ~LantavoWaitingReasons.FolderNotReady;
            }

            if (changeType.HasFlag(LantavoTargetChangeTypes.PrinterMediaSizeSetting))
            {
                result = result & ~LantavoWaitingReasons.LargerThanDescribableByGraphicFormat;
            }

            // A cut setting change can affect size matching, wastage and cut type availability, so
            // all three reasons are cleared together.
            if (changeType.HasFlag(LantavoTargetChangeTypes.PrinterMediaCutSetting))
            {
                result = result & ~(LantavoWaitingReasons.WrongWastage | LantavoWaitingReasons.NoMatchingMediaFound | LantavoWaitingReasons.MediaCutTypeMissing);
            }

            return result;
        }

        /// <summary>
        /// Checks whether or not the printer has suitable state for printing taking only errors, pause state, etc. into account. Actual media size will not be checked.
        /// </summary>
        /// <param name="initialReasons">The job status which should be checked for extension.</param>
        /// <param name="printer">Printer to be checked now.</param>
        /// <returns>The complete set of job status including <paramref name="initialReasons"/> extended by a check of its printability dependend on printer settings.</returns>
        public static LantavoWaitingReasons CheckIsReadyForPrinting(this LantavoWaitingReasons initialReasons, LantavoInstalledPrinter printer)
        {
            // The four printer-state flags are cleared before they are re-evaluated, so a
            // condition that has ended does not linger. All other flags in initialReasons are kept
            // as they are.
            var result = initialReasons;

            result &= ~LantavoWaitingReasons.ErrorState;
            result &= ~LantavoWaitingReasons.Paused;
            result &= ~LantavoWaitingReasons.Maintenance;
            result &= ~LantavoWaitingReasons.PrinterDisabled;

            // A missing printer is reported only as PrinterDisabled. The pause, maintenance and
            // error checks are not reached in that case.
            if (printer == null)
            {
                result |= LantavoWaitingReasons.PrinterDisabled;
                return result;
            }

            if (!printer.IsAvailable)
            {
                result |= LantavoWaitingReasons.PrinterDisabled;
            }

            if (printer.IsPaused)
            {
                result |= LantavoWaitingReasons.Paused;
            }

            if (printer.IsInConfiguration)
            {
                result |= LantavoWaitingReasons.Maintenance;
            }

            // Any printer error, or a running system operation, counts as an error state for
            // waiting purposes.
            if (printer.PrinterStateInfo.State.Errors != LantavoPrinterErrors.None || printer.PrinterStateInfo.State.Activities.HasFlag(LantavoPrinterActivities.SystemOperation))
            {
                result |= LantavoWaitingReasons.ErrorState;
            }

            return result;
        }

        /// <summary>
        /// Checks whether or not the currently selected printer is suitable for printing taking only errors, missing/loaded paper size, etc. into account and also if the folder (if present) has any errors.
        /// </summary>
        /// <param name="initialReasons">The job status which should be checked for extension.</param>
        /// <param name="printer">Currently selected printer.</param>
        /// <param name="jobObject">The job object to be printed.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <param name="hostPrinterSetting">Host printer setting.</param>
        /// <returns>The complete set of job status including <paramref name="initialReasons"/> extended by a check of its printability  dependend on the job object.</returns>
        public static LantavoWaitingReasons CheckIsPrintable(this LantavoWaitingReasons initialReasons, LantavoInstalledPrinter printer, LantavoJobObject jobObject, double sizingThresholdInMM, LantavoHostPrinterSetting hostPrinterSetting)
        {
            if (jobObject == null)
            {
                throw new ArgumentNullException(nameof(jobObject));
            }

            if (hostPrinterSetting == null)
            {
                throw new ArgumentNullException(nameof(hostPrinterSetting));
            }

            // All other reasons in initialReasons, such as those from CheckIsReadyForPrinting, are
            // carried through. Only the media, folder, image length and wastage reasons are
            // recomputed below.
            var result = initialReasons;

            // Remove the media, folder, image length and wastage related reasons from initial reasons
            // so it will be ensured that no prior reasons will remain in this calculation.
            result &= ~LantavoWaitingReasons.NoMatchingMediaFound;
            result &= ~LantavoWaitingReasons.MediaMissing;
            result &= ~LantavoWaitingReasons.WaitForOtherJob;
            result &= ~LantavoWaitingReasons.FolderNotReady;
            result &= ~LantavoWaitingReasons.LargerThanDescribableByGraphicFormat;
            result &= ~LantavoWaitingReasons.WrongWastage;

            // Without a printer no media or folder reason can be derived, so the result holds none
            // of the reasons cleared above.
            if (printer == null)
            {
                LantavoTracer.TraceWarning("There is no printer, so the method will return.");
                return result;
            }

            if (jobObject.JobPanel != null)
            {
                var jobObjectAbsoluteOutputRect = jobObject.JobPanel.ScaledAbsoluteOutputRectangle;
                var jobArea = jobObject.JobPanel.JobArea;
                // An empty output rectangle skips the size and image length checks entirely. The
                // folder check further down still runs.
                if (jobObjectAbsoluteOutputRect != null && jobObjectAbsoluteOutputRect.Area != default(double))
                {
                    // A printer without a printable margin is treated as having a default margin,
                    // so the size checks always get a non-null margin.
                    var printerPrintableMargin = printer.PrinterMargin(LantavoMarginType.Printable) ?? new LantavoMargin();

                    if (hostPrinterSetting.QueueingMode == LantavoJobQueueingMode.OpenApi)
                    {
                        // A RequestedFeederMediaSizeId of -1 means no explicit media size was
                        // requested. Only then is the job matched against feeders or media sizes.
                        if (jobArea.RequestedFeederMediaSizeId == -1)
                        {
                            switch (hostPrinterSetting.MediaSizeMode)
                            {
                                // Undefined media size mode is handled like the feeder model.
                                case LantavoHostPrinterMediaSizeMode.Undefined:
                                case LantavoHostPrinterMediaSizeMode.FeederModel:
                                    result |= CheckIsPrintableByFeeders(printer, jobObject, sizingThresholdInMM, jobObjectAbsoluteOutputRect, printerPrintableMargin);
                                    break;
                                case LantavoHostPrinterMediaSizeMode.MediaSizeModel:
                                    result |= CheckIsPrintableByMediaSize(printer, jobObject, sizingThresholdInMM, jobObjectAbsoluteOutputRect, printerPrintableMargin);
                                    break;
                                // An unknown mode is only traced. No media reason is added, so the
                                // job is not held back by media in that case.
                                default:
                                    LantavoTracer.TraceError("Undefined media size mode {0}", hostPrinterSetting.MediaSizeMode);
                                    break;
                            }
                        }
                        else
                        {
                            // With an explicit media size in OpenApi mode, no media check is done
                            // here. The job keeps only the reasons gathered so far.
                            LantavoTracer.TraceInfo("The job object {0} has its media size set, so it will be queued to openAPI. The status will be set to {1}.", jobObject.Id, result);
                        }
                    }
                    else
                    {
                        // Outside OpenApi mode the feeder check runs even when a media size id is
                        // set. In that case the size matching is skipped inside and the id is
                        // matched against the loaded media instead.
                        result |= CheckIsPrintableByFeeders(printer, jobObject, sizingThresholdInMM, jobObjectAbsoluteOutputRect, printerPrintableMargin);
                        LantavoTracer.TraceInfo("The job object {0} has status set to {1} by checking available feeders.", jobObject.Id, result);
                    }

                    // The length limit is enforced only in Minimize mode and only when a positive
                    // maximum is configured. A value of zero or below disables it.
                    if (hostPrinterSetting.MaximumImageLength > 0 && hostPrinterSetting.MaximumImageLengthBehavior == LantavoMaximumImageLengthBehavior.Minimize)
                    {
                        var rotation = jobArea.EffectiveScalingPlacement.OutputRotation;
                        // With a quarter turn the job's width runs along the paper feed, so the
                        // width becomes the image length. For example, a 600 x 2000 mm job rotated
                        // by 90 degrees has a length of 600.
                        var isSwitchToRotation = rotation == LantavoRotation.Deg90 || rotation == LantavoRotation.Deg270;

                        var imageLength = isSwitchToRotation ? jobObjectAbsoluteOutputRect.Size.Width : jobObjectAbsoluteOutputRect.Size.Height;

                        if (imageLength > hostPrinterSetting.MaximumImageLength)
                        {
                            result |= LantavoWaitingReasons.LargerThanDescribableByGraphicFormat;

                            LantavoTracer.TraceWarning(
                                "The size of job object {0} is exceeding the maximum image length of {1}. The status will be set to {2}.",
                                jobObject.Id,
                                hostPrinterSetting.MaximumImageLength,
                                result);
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("The jobObject seems to be broken, as the rectangle is null or empty.");
                }

                // The folder is checked only when the job asks for folding. Any one of a missing
                // folder, an uninstalled folder or a folder error sets FolderNotReady.
                if (jobArea?.Finishing.Folding?.DoFolding == true)
                {
                    // Check whether or not the folder is suitable if some manual folding exists.
                    var folder = printer.PrinterStateInfo.Folder;
                    if (folder == null)
                    {
                        result |= LantavoWaitingReasons.FolderNotReady;
                        LantavoTracer.TraceWarning("The folder is null for printer {0}. The status will be set to {1}.", printer.DisplayName, result);
                    }
                    else if (!folder.Installed.Installed)
                    {
                        result |= LantavoWaitingReasons.FolderNotReady;
                        LantavoTracer.TraceWarning("The folder is not installed for printer {0}. The status will be set to {1}.", printer.DisplayName, result);
                    }
                    else if (folder.State.Errors != LantavoFinishingDeviceErrors.None)
                    {
                        result |= LantavoWaitingReasons.FolderNotReady;
                        LantavoTracer.TraceWarning("The folder for printer {0} has error {1}. The status will be set to {2}.", printer.DisplayName, folder.State.Errors, result);
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("The jobObject seems to be broken, as the jobPanel is null.");
            }

            return result;
        }

        /// <summary>
        /// All the sizes from <paramref name="mediaSizes"/>, which are fitting for being the base for the <paramref name="rect"/> , considering the possibility of rotating it.
        /// </summary>
        /// <param name="rect">The wanted size of the panel.</param>
        /// <param name="jobObject">Job object which depends the finding process.</param>
        /// <param name="mediaSizes">The presettable media sizes.</param>
        /// <param name="margin">The printable margin of the used printer.</param>
        /// <param name="sizingThresholdInMM">Sizing threshold (in millimeter).</param>
        /// <param name="maximumWastage">After the check of wastage, if needed.</param>
        /// <returns>A list of all fitting <see cref="LantavoMediaSize"/>.</returns>
        public static IEnumerable<LantavoMediaSize> MediaSizesFittingBySize(LantavoMillimeterRectangle rect, LantavoJobObject jobObject, IEnumerable<LantavoMediaSize> mediaSizes, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage)
        {
            if (rect == null)
            {
                throw new ArgumentNullException(nameof(rect));
            }

            if (mediaSizes == null)
            {
                throw new ArgumentNullException(nameof(mediaSizes));
            }

            if (margin == null)
            {
                throw new ArgumentNullException(nameof(margin));
            }

            // An empty list is returned when the job has no job area. The same happens for a
            // rotation value not listed below.
            var result = new List<LantavoMediaSize>();

            var jobArea = jobObject?.JobPanel?.JobArea;

            if (jobArea != null)
            {
                // The rotation decides which side of the job is compared with the media width X.
                // Width is used for 0 and 180 degrees, height for 90 and 270 degrees, and either
                // side otherwise.
                switch (jobArea.EffectiveScalingPlacement.OutputRotation)
                {
                    case LantavoRotation.Undefined:
                    case LantavoRotation.Invalid:
                    case LantavoRotation.Automatically:
                        // With no fixed rotation, a size qualifies if either orientation fits the
                        // width and keeps wastage within the limit. Height is not checked here.
                        // Wastage is 1 - usedWidth / X. For example, 800 mm on 1000 mm media gives
                        // 0.2, which passes a limit of 0.25 and fails a limit of 0.15. A
                        // maximumWastage of zero or below turns the wastage test off.
                        result.AddRange(mediaSizes.Where(x => CheckWidth(x, rect.Size, false, margin, sizingThresholdInMM) && x.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Width / x.X < maximumWastage) || CheckWidth(x, rect.Size, true, margin, sizingThresholdInMM) && x.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Height / x.X < maximumWastage)));

                        break;
                    case LantavoRotation.Deg0:
                    case LantavoRotation.Deg180:
                        // With a fixed orientation both width and height must fit. X > 0 keeps the
                        // wastage division defined.
                        result.AddRange(mediaSizes.Where(x => CheckWidth(x, rect.Size, false, margin, sizingThresholdInMM) && CheckHeight(x, rect.Size, false, margin, sizingThresholdInMM) && x.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Width / x.X < maximumWastage)));

                        break;
                    case LantavoRotation.Deg90:
                    case LantavoRotation.Deg270:
                        result.AddRange(mediaSizes.Where(x => CheckWidth(x, rect.Size, true, margin, sizingThresholdInMM) && CheckHeight(x, rect.Size, true, margin, sizingThresholdInMM) && x.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Height / x.X < maximumWastage)));

                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Get a list of <see cref="LantavoFeeder"/> which can be used for this job object according to panelSetting, printSetting and printer.
        /// </summary>
        /// <param name="jobObject">Job object to be checked.</param>
        /// <param name="printer">Printer the job object is going to be printed with.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <returns>A new list of <see cref="LantavoFeeder"/> matching the specified criterion, never <see langworld="null"/>.</returns>
        public static IEnumerable<LantavoFeeder> PossibleFeeders(this LantavoJobObject jobObject, LantavoPrinterInfo printer, double sizingThresholdInMM)
        {
            if (jobObject == null)
            {
                throw new ArgumentNullException(nameof(jobObject));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            var result = new List<LantavoFeeder>();

            // jobObject is known to be non-null here; only the panel and area may be missing.
            var jobArea = jobObject?.JobPanel?.JobArea;

            if (jobArea != null)
            {
                IEnumerable<LantavoFeeder> feeders = Enumerable.Empty<LantavoFeeder>();
                // Only installed feeders without errors are considered. Feeder warnings are not
                // checked here.
                if (printer.PrinterStateInfo != null && printer.PrinterStateInfo.Feeders != null)
                {
                    feeders = printer.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed && x.State.Errors == LantavoFeederErrors.None);
                }

                var jobObjectAbsoluteOutputRect = jobObject.JobPanel.ScaledAbsoluteOutputRectangle;
                if (jobObjectAbsoluteOutputRect != null)
                {
                    var printerPrintableMargin = printer.PrinterMargin(LantavoMarginType.Printable) ?? new LantavoMargin();

                    if (jobArea.RequestedFeederMediaSizeId == -1)
                    {
                        // A nesting mode other than PreferQuality, or a panel mode other than Act,
                        // disables the wastage limit. The same rule is used by
                        // CheckIsPrintableByFeeders and CheckIsPrintableByMediaSize, so they must
                        // stay in step.
                        var ignoreWastageDueToSpecialHandling = (jobArea.PrintSetting != null && jobArea.PrintSetting.NestingMode != LantavoNestMode.PreferQuality) || (jobArea.PanelSetting != null && jobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Act);

                        if (jobArea.IgnoreWastage || ignoreWastageDueToSpecialHandling)
                        {
                            feeders = FeedersFittingBySize(jobObjectAbsoluteOutputRect, jobObject, feeders, printerPrintableMargin, sizingThresholdInMM, -1);
                        }
                        else
                        {
                            feeders = FeedersFittingBySize(jobObjectAbsoluteOutputRect, jobObject, feeders, printerPrintableMargin, sizingThresholdInMM, printer.Placement.MaximumWastage);
                        }
                    }

                    // Feeder type, envelope and requested media size id filters apply whether or
                    // not the size matching ran.
                    feeders = FeedersSatisfyingRequest(jobObject, feeders);
                }

                // Media ids are compared case-insensitively with an ordinal comparison, matching
                // the other media id checks in this class.
                feeders = feeders.Where(x => string.Equals(x.LoadedMedia.MediaIdBidi.MediaId, jobArea.UsedMediaIdentifier.GetMediaIdAsString(), StringComparison.OrdinalIgnoreCase));

                result.AddRange(feeders);
            }

            return result;
        }

        /// <summary>
        /// Method checks whether or not any item in current exist in other. If so method return true.
        /// </summary>
        /// <param name="current">Enum to check.</param>
        /// <param name="other">Category to check, if contained in current.</param>
        /// <returns>Returns true, if current contains other in any way.</returns>
        public static bool HasAny(this LantavoPrinterActivities current, LantavoPrinterActivities other)
        {
            // Returns true if at least one flag is shared. Unlike HasFlag, a partial overlap is
            // enough.
            return (current & other) != 0;
        }

        /// <summary>
        /// Method checks whether or not any item in current exist in other. If so method return true.
        /// </summary>
        /// <param name="current">The change type.</param>
        /// <param name="other">Category to check, if contained in current.</param>
        /// <returns>Returns true, if current contains other in any way.</returns>
        public static bool HasAny(this LantavoTargetChangeTypes current, LantavoTargetChangeTypes other)
        {
            // Comparing with the default value (no flags) keeps this independent of the enum's
            // underlying type.
            return (current & other) != default(LantavoTargetChangeTypes);
        }

        /// <summary>
        /// Use this method to set private when the fitting job type.
        /// </summary>
        /// <param name="jobType">Current job type.</param>
        /// <param name="isPrivate">True if job type is private. </param>
        /// <returns>Job type converted to public/private.</returns>
        public static LantavoJobTypes ConvertPrivacy(this LantavoJobTypes jobType, bool isPrivate)
        {
            // Only the Private flag is changed; all other job type flags are preserved.
            if (!isPrivate)
            {
                return jobType & ~LantavoJobTypes.Private;
            }

            return jobType | LantavoJobTypes.Private;
        }

        /// <summary>
        /// Checks whether or not the printer is able to print the job object by queueing it to a feeder.
        /// </summary>
        /// <param name="printer">Currently selected printer.</param>
        /// <param name="jobObject">The job object to be printed.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <param name="rect">Jobs rectangle.</param>
        /// <param name="margin">Printing margin.</param>
        /// <returns>Waiting reasons.</returns>
        private static LantavoWaitingReasons CheckIsPrintableByFeeders(LantavoInstalledPrinter printer, LantavoJobObject jobObject, double sizingThresholdInMM, LantavoMillimeterRectangle rect, LantavoMargin margin)
        {
            // check by feeders
            var result = default(LantavoWaitingReasons);

            // Feeders with a failed focusing warning are excluded here, unlike in PossibleFeeders.
            var passList = new List<LantavoFeeder>();
            if (printer.PrinterStateInfo != null && printer.PrinterStateInfo.Feeders != null)
            {
                passList.AddRange(printer.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed && x.State.Errors == LantavoFeederErrors.None && !x.State.Warnings.HasFlag(LantavoFeederWarnings.FocusingFailed)));
            }

            IEnumerable<LantavoFeeder> list = passList;

            // Two candidate sets are kept. list fits by size ignoring wastage. matchingSizeList
            // also respects the wastage limit. Comparing them tells a wastage problem apart from a
            // size problem.
            IEnumerable<LantavoFeeder> matchingSizeList = passList;

            var nowJobArea = jobObject.JobPanel.JobArea;

            if (nowJobArea.RequestedFeederMediaSizeId == -1)
            {
                // When a media size id is requested, both sets stay as the full passList. The id
                // filter in FeedersSatisfyingRequest then does the matching.
                list = FeedersFittingBySize(rect, jobObject, passList, margin, sizingThresholdInMM, -1);

                var ignoreWastageDueToSpecialHandling = (nowJobArea.PrintSetting != null && nowJobArea.PrintSetting.NestingMode != LantavoNestMode.PreferQuality) || (nowJobArea.PanelSetting != null && nowJobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Act);

                if (nowJobArea.IgnoreWastage || ignoreWastageDueToSpecialHandling)
                {
                    matchingSizeList = list;
                }
                else
                {
                    matchingSizeList = FeedersFittingBySize(rect, jobObject, passList, margin, sizingThresholdInMM, printer.Placement.MaximumWastage);
                }
            }

            list = FeedersSatisfyingRequest(jobObject, list);
            matchingSizeList = FeedersSatisfyingRequest(jobObject, matchingSizeList);

            // The first three reasons are mutually exclusive and checked from most to least basic:
            // no fitting feeder, then no fitting feeder with the right media loaded, then only a
            // wastage mismatch.
            if (!list.Any())
            {
                result |= LantavoWaitingReasons.NoMatchingMediaFound;
                LantavoTracer.TraceWarning("There is no feeder satisfying the request for job object {0}. The status will be set to {1}.", jobObject.Id, result);
            }
            else
            {
                var loadedMediaIsMatching = list.Where(x => string.Equals(x.LoadedMedia.MediaIdBidi.MediaId, nowJobArea.UsedMediaIdentifier.GetMediaIdAsString(), StringComparison.OrdinalIgnoreCase));
                if (!loadedMediaIsMatching.Any())
                {
                    result |= LantavoWaitingReasons.WaitForOtherJob;
                    LantavoTracer.TraceWarning("There is no feeder satisfying the media request for job object {0}. The status will be set to {1}.", jobObject.Id, result);
                }
                else if (!matchingSizeList.Intersect(loadedMediaIsMatching).Any())
                {
                    result |= LantavoWaitingReasons.WrongWastage;
                    LantavoTracer.TraceWarning("There is no feeder satisfying the wastage request ({2}) for job object {0}. The status will be set to {1}.", jobObject.Id, result, printer.Placement.MaximumWastage);
                }
            }

            // MediaMissing is judged against all usable feeders, regardless of size. So it can be
            // set together with any of the reasons above.
            if (!passList.Any(x => string.Equals(x.LoadedMedia.MediaIdBidi.MediaId, nowJobArea.UsedMediaIdentifier.GetMediaIdAsString(), StringComparison.OrdinalIgnoreCase)))
            {
                result |= LantavoWaitingReasons.MediaMissing;
                LantavoTracer.TraceWarning("The requested media \"{0}\" for job object {1} is not loaded in any feeder. The status will be set to {2}.", nowJobArea.UsedMediaIdentifier.GetMediaIdAsString(), jobObject.Id, result);
            }

            return result;
        }

        /// <summary>
        /// Gets the corresponding <see cref="LantavoMediaCutType"/> based on the feeder.
        /// </summary>
        /// <param name="feederType">The type of the feeder.</param>
        /// <returns>The corresponding cut type, if none could be found <see cref="LantavoMediaCutType.Invalid"/>.</returns>
        public static LantavoMediaCutType CorrespondingMediaCutType(this LantavoFeederType feederType)
        {
            // Feeder types other than those listed return the default value of
            // LantavoMediaCutType.
            var result = default(LantavoMediaCutType);
            switch (feederType)
            {
                case LantavoFeederType.InFinisher:
                    result = LantavoMediaCutType.Roll;
                    break;
                case LantavoFeederType.External:
                case LantavoFeederType.Envelope:
                    result = LantavoMediaCutType.Cut;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks whether or not the printer is able to print the job object by selecting an exact job size.
        /// </summary>
        /// <param name="printer">Currently selected printer.</param>
        /// <param name="jobObject">The job object to be printed.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <param name="rect">Jobs rectangle.</param>
        /// <param name="margin">Printing margin.</param>
        /// <returns>Waiting reasons.</returns>
        private static LantavoWaitingReasons CheckIsPrintableByMediaSize(LantavoInstalledPrinter printer, LantavoJobObject jobObject, double sizingThresholdInMM, LantavoMillimeterRectangle rect, LantavoMargin margin)
        {
            var waitingReason = default(LantavoWaitingReasons);

            var jobArea = jobObject?.JobPanel?.JobArea;

            if (jobArea != null)
            {
                // Candidate sizes depend on the requested feeder type and the feeders present.
                var possibleSizes = printer.PrinterStateInfo.MediaSizes.PossibleMediaSizes(printer.PrinterStateInfo.Feeders, jobArea.RequestedFeederType);
                var requestedCut = CorrespondingMediaCutType(jobArea.RequestedFeederType);

                // Without a cut type tied to the feeder, roll media is assumed.
                if (requestedCut == LantavoMediaCutType.Invalid)
                {
                    requestedCut = LantavoMediaCutType.Roll;
                }

                // The first query ignores wastage. The second one below applies the limit, so the
                // two failures can be reported as different reasons.
                var mediaSizeExists = MediaSizesFittingBySize(rect, jobObject, possibleSizes, margin, sizingThresholdInMM, -1).Where(x => x.CutType == requestedCut);
                double maximumWastage;

                var ignoreWastageDueToSpecialHandling = (jobArea.PrintSetting != null && jobArea.PrintSetting.NestingMode != LantavoNestMode.PreferQuality) || (jobArea.PanelSetting != null && jobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Act);

                if (jobArea.IgnoreWastage || ignoreWastageDueToSpecialHandling)
                {
                    maximumWastage = -1;
                }
                else
                {
                    maximumWastage = printer.Placement.MaximumWastage;
                }

                var mediaSizeFittingWastage = MediaSizesFittingBySize(rect, jobObject, possibleSizes, margin, sizingThresholdInMM, maximumWastage).Where(x => x.CutType == requestedCut);

                // NoMatchingMediaFound takes precedence. WrongWastage is reported only when some
                // size fits but none within the wastage limit.
                if (!mediaSizeExists.Any())
                {
                    waitingReason |= LantavoWaitingReasons.NoMatchingMediaFound;
                    LantavoTracer.TraceWarning("There is no media size for job object {0}. The status will be set to {1}.", jobObject.Id, waitingReason);
                }
                else if (!mediaSizeFittingWastage.Any())
                {
                    waitingReason |= LantavoWaitingReasons.WrongWastage;
                    LantavoTracer.TraceWarning("There is no media size satisfying the wastage request ({2}) for job object {0}. The status will be set to {1}.", jobObject.Id, waitingReason, maximumWastage);
                }
            }

            return waitingReason;
        }

        /// <summary>
        /// All the feeders from <paramref name="feeders"/>, which are fitting for being the base for the <paramref name="rect"/> , considering the possibility of rotating it.
        /// </summary>
        /// <param name="rect">The wanted size of the panel.</param>
        /// <param name="jobObject">Jobobject which depends the finding process.</param>
        /// <param name="feeders">The source <see cref="LantavoFeeder"/> list.</param>
        /// <param name="margin">The printable margin.</param>
        /// <param name="sizingThresholdInMM">Sizing threshold (in millimeter).</param>
        /// <returns>A list of all feeders.</returns>
        /// <param name="maximumWastage">After the check of wastage, if needed.</param>
        private static IEnumerable<LantavoFeeder> FeedersFittingBySize(LantavoMillimeterRectangle rect, LantavoJobObject jobObject, IEnumerable<LantavoFeeder> feeders, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage)
        {
            if (rect == null)
            {
                throw new ArgumentNullException(nameof(rect));
            }

            if (jobObject == null)
            {
                throw new ArgumentNullException(nameof(jobObject));
            }

            if (feeders == null)
            {
                throw new ArgumentNullException(nameof(feeders));
            }

            if (margin == null)
            {
                throw new ArgumentNullException(nameof(margin));
            }

            var result = new List<LantavoFeeder>();

            var jobArea = jobObject?.JobPanel?.JobArea;

            // Undefined and Invalid rotations use the remaining-paper check instead of the sheet
            // height check. Automatic rotation checks both orientations in full.
            if (jobArea != null)
            {
                switch (jobArea.EffectiveScalingPlacement.OutputRotation)
                {
                    case LantavoRotation.Undefined:
                    case LantavoRotation.Invalid:
                        FeedersFittingBySizeUndefinedOrInvalidRotation(rect, feeders, margin, sizingThresholdInMM, maximumWastage, result);

                        break;
                    case LantavoRotation.Automatically:
                        FeedersFittingBySizeAutomaticRotation(rect, feeders, margin, sizingThresholdInMM, maximumWastage, result);

                        break;
                    case LantavoRotation.Deg0:
                    case LantavoRotation.Deg180:
                        FeedersFittingBySizeNoOr180Rotation(rect, feeders, margin, sizingThresholdInMM, maximumWastage, result);

                        break;
                    case LantavoRotation.Deg90:
                    case LantavoRotation.Deg270:
                        FeedersFittingBySize90Or270Rotation(rect, feeders, margin, sizingThresholdInMM, maximumWastage, result);

                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Feeders fitting by size, because they have a rotation value inside.
        /// </summary>
        /// <param name="rect">Size of the panel.</param>
        /// <param name="feeders">The feeders, may f1qall in.</param>
        /// <param name="margin">The margin witch should be subtract from the paper.</param>
        /// <param name="sizingThresholdInMM">sizingthreshold.</param>
        /// <param name="maximumWastage">If this needs to be checked too.</param>
        /// <param name="result">Pass the list, witch should be filled.</param>
        private static void FeedersFittingBySize90Or270Rotation(LantavoMillimeterRectangle rect, IEnumerable<LantavoFeeder> feeders, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage, List<LantavoFeeder> result)
        {
            // A quarter turn compares the job height with the media width X, and the job width
            // with the media length Y and the remaining paper.
            result.AddRange(feeders.Where(x => CheckWidth(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && CheckHeight(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && x.LoadedMedia.MediaSize.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Height / x.LoadedMedia.MediaSize.X < maximumWastage) && CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, true, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM)));
        }

        /// <summary>
        /// Feeders fitting by size, because they have a rotation value inside.
        /// </summary>
        /// <param name="rect">Size of the panel.</param>
        /// <param name="feeders">The feeders, may f1qall in.</param>
        /// <param name="margin">The margin witch should be subtract from the paper.</param>
        /// <param name="sizingThresholdInMM">sizingthreshold.</param>
        /// <param name="maximumWastage">If this needs to be checked too.</param>
        /// <param name="result">Pass the list, witch should be filled.</param>
        private static void FeedersFittingBySizeNoOr180Rotation(LantavoMillimeterRectangle rect, IEnumerable<LantavoFeeder> feeders, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage, List<LantavoFeeder> result)
        {
            result.AddRange(feeders.Where(x => CheckWidth(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && CheckHeight(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && x.LoadedMedia.MediaSize.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Width / x.LoadedMedia.MediaSize.X < maximumWastage) && CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, false, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM)));
        }

        /// <summary>
        /// Feeders fitting by size, because they have a automatical rotation value inside.
        /// </summary>
        /// <param name="rect">Size of the panel.</param>
        /// <param name="feeders">The feeders, may f1qall in.</param>
        /// <param name="margin">The margin witch should be subtract from the paper.</param>
        /// <param name="sizingThresholdInMM">sizingthreshold.</param>
        /// <param name="maximumWastage">If this needs to be checked too.</param>
        /// <param name="result">Pass the list, witch should be filled.</param>
        private static void FeedersFittingBySizeAutomaticRotation(LantavoMillimeterRectangle rect, IEnumerable<LantavoFeeder> feeders, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage, List<LantavoFeeder> result)
        {
            // Both orientations are added, so a feeder that fits either way appears twice until
            // the Distinct step below.
            result.AddRange(feeders.Where(x => CheckWidth(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && CheckHeight(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && x.LoadedMedia.MediaSize.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Width / x.LoadedMedia.MediaSize.X < maximumWastage) && CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, false, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM)));

            result.AddRange(feeders.Where(x => CheckWidth(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && CheckHeight(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && x.LoadedMedia.MediaSize.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Height / x.LoadedMedia.MediaSize.X < maximumWastage) && CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, true, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM)));
            // The list is rebuilt in place because the caller owns result and reads it after this
            // method returns.
            var distinctFeeders = result.Distinct().ToList();
            result.Clear();
            result.AddRange(distinctFeeders);
        }

        /// <summary>
        /// Feeders fitting by size, because they have a undefined or invalid rotation value inside. (Not good, but passes by server.)
        /// </summary>
        /// <param name="rect">Size of the panel.</param>
        /// <param name="feeders">The feeders, may f1qall in.</param>
        /// <param name="margin">The margin witch should be subtract from the paper.</param>
        /// <param name="sizingThresholdInMM">sizingthreshold.</param>
        /// <param name="maximumWastage">If this needs to be checked too.</param>
        /// <param name="result">Pass the list, witch should be filled.</param>
        private static void FeedersFittingBySizeUndefinedOrInvalidRotation(LantavoMillimeterRectangle rect, IEnumerable<LantavoFeeder> feeders, LantavoMargin margin, double sizingThresholdInMM, double maximumWastage, List<LantavoFeeder> result)
        {
            // Either orientation qualifies here. The sheet height is not checked; only the
            // remaining paper is.
            result.AddRange(feeders.Where(x => CheckWidth(x.LoadedMedia.MediaSize, rect.Size, false, margin, sizingThresholdInMM) && CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, false, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM) && x.LoadedMedia.MediaSize.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Width / x.LoadedMedia.MediaSize.X < maximumWastage) || CheckWidth(x.LoadedMedia.MediaSize, rect.Size, true, margin, sizingThresholdInMM) && CheckRemainingHeight(x.LoadedMedia.RemainingPaper, rect.Size, true, x.LoadedMedia.MediaSize, margin, sizingThresholdInMM) && x.LoadedMedia.MediaSize.X > 0 && (maximumWastage <= 0 || 1 - rect.Size.Height / x.LoadedMedia.MediaSize.X < maximumWastage)));
        }

        /// <summary>
        /// Return all feeders satisfying request.
        /// </summary>
        /// <param name="jobObject">Jobobject to check with.</param>
        /// <param name="feederList">The list to be done.</param>
        /// <returns>A list of matching feeders.</returns>
        private static IEnumerable<LantavoFeeder> FeedersSatisfyingRequest(LantavoJobObject jobObject, IEnumerable<LantavoFeeder> feederList)
        {
            if (jobObject == null)
            {
                throw new ArgumentNullException(nameof(jobObject));
            }

            if (feederList == null)
            {
                throw new ArgumentNullException(nameof(feederList));
            }

            var result = new List<LantavoFeeder>();
            // The input is copied so the filters below never change the caller's collection.
            result.AddRange(feederList);

            var jobArea = jobObject?.JobPanel?.JobArea;

            if (jobArea != null)
            {
                // An Undefined requested type allows any feeder type.
                if (jobArea.RequestedFeederType != LantavoFeederType.Undefined)
                {
                    result.RemoveAll(x => x.Type != jobArea.RequestedFeederType);
                }

                // Envelope feeders are used only when envelopes are explicitly requested, even if
                // the requested type is Undefined.
                if (jobArea.RequestedFeederType != LantavoFeederType.Envelope)
                {
                    result.RemoveAll(x => x.Type == LantavoFeederType.Envelope);
                }

                // An explicit size id must match the loaded media exactly, independent of the size
                // checks.
                if (jobArea.RequestedFeederMediaSizeId != -1)
                {
                    result.RemoveAll(x => x.LoadedMedia.MediaSize.Id != jobArea.RequestedFeederMediaSizeId);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to use in FindFeeder, if the Width matters.
        /// </summary>
        /// <param name="paperSize">Papersize, that may fit.</param>
        /// <param name="jobObjectSize">Size of the JobObject.</param>
        /// <param name="switchAspectRatio">To switch to consider the aspect ratio.</param>
        /// <param name="margin">Sets the values, the papersize may be smaller.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold (in millimeter).</param>
        /// <returns>True, if the papersize possibly fits.</returns>
        private static bool CheckWidth(LantavoSizeTuple paperSize, LantavoMillimeterSize jobObjectSize, bool switchAspectRatio, LantavoMargin margin, double sizingThresholdInMM)
        {
            if (jobObjectSize == null)
            {
                throw new ArgumentNullException(nameof(jobObjectSize));
            }

            if (paperSize == null)
            {
                throw new ArgumentNullException(nameof(paperSize));
            }

            if (margin == null)
            {
                throw new ArgumentNullException(nameof(margin));
            }

            // switchAspectRatio compares the job height instead of its width. Margins shrink the
            // usable width and the threshold tolerates a small excess. For example, on 914 mm
            // media with 5 + 5 mm margins and a 2 mm threshold, a job up to 906 mm wide fits. A
            // width of -1 is accepted as fitting any size.
            if (switchAspectRatio)
            {
                if (((paperSize.X - (margin.Left + margin.Right)) + sizingThresholdInMM) >= jobObjectSize.Height || paperSize.X == -1)
                {
                    return true;
                }
            }
            else
            {
                if (((paperSize.X - (margin.Left + margin.Right)) + sizingThresholdInMM) >= jobObjectSize.Width || paperSize.X == -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Method to use in FindFeeder, if the Height matters.
        /// </summary>
        /// <param name="paperSize">Papersize, that may fit.</param>
        /// <param name="jobObjectSize">Size of the JobObject.</param>
        /// <param name="switchAspectRatio">To switch to consider the aspect ratio.</param>
        /// <param name="margin">Sets the values, the papersize may be smaller.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <returns>True, if the papersize possibly fits.</returns>
        private static bool CheckHeight(LantavoSizeTuple paperSize, LantavoMillimeterSize jobObjectSize, bool switchAspectRatio, LantavoMargin margin, double sizingThresholdInMM)
        {
            if (jobObjectSize == null)
            {
                throw new ArgumentNullException(nameof(jobObjectSize));
            }

            if (paperSize == null)
            {
                throw new ArgumentNullException(nameof(paperSize));
            }

            if (margin == null)
            {
                throw new ArgumentNullException(nameof(margin));
            }

            // Setting feeders should not be checked
            if (paperSize.Y <= 0)
            {
                return true;
            }

            if (switchAspectRatio)
            {
                if (((paperSize.Y - (margin.Top + margin.Bottom)) + sizingThresholdInMM) >= jobObjectSize.Width || paperSize.Y == -1)
                {
                    return true;
                }
            }
            else
            {
                if (((paperSize.Y - (margin.Top + margin.Bottom)) + sizingThresholdInMM) >= jobObjectSize.Height || paperSize.Y == -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Method to use in FindFeeder, if the Height matters.
        /// </summary>
        /// <param name="remainingPaper">Remainingpaper, that may fit.</param>
        /// <param name="jobObjectSize">Size of the JobObject.</param>
        /// <param name="switchAspectRatio">To switch to consider the aspect ratio.</param>
        /// <param name="paperSize">The paper size to check the gap beetween paper size and remaining paper.</param>
        /// <param name="margin">Sets the values, the papersize may be smaller.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <returns>True, if the papersize possibly fits.</returns>
        private static bool CheckRemainingHeight(LantavoRemainingPaperBidi remainingPaper, LantavoMillimeterSize jobObjectSize, bool switchAspectRatio, LantavoSizeTuple paperSize, LantavoMargin margin, double sizingThresholdInMM)
        {
            if (jobObjectSize == null)
            {
                throw new ArgumentNullException(nameof(jobObjectSize));
            }

            if (paperSize == null)
            {
                throw new ArgumentNullException(nameof(paperSize));
            }

            if (remainingPaper == null)
            {
                throw new ArgumentNullException(nameof(remainingPaper));
            }

            if (margin == null)
            {
                throw new ArgumentNullException(nameof(margin));
            }

            // Remaining paper in units other than millimetres cannot be compared, so the check
            // passes.
            if (remainingPaper.Unit == LantavoFeederUnit.Millimeter)
            {
                if (switchAspectRatio)
                {
                    // It is enough that either the remaining roll or the nominal sheet length
                    // holds the job after margins and threshold.
                    if (((remainingPaper.Value - (margin.Top + margin.Bottom)) + sizingThresholdInMM) >= jobObjectSize.Width || ((paperSize.Y - (margin.Top + margin.Bottom)) + sizingThresholdInMM) >= jobObjectSize.Width)
                    {
                        return true;
                    }
                }
                else
                {
                    // Without rotation, an unbounded media length (Y of zero or below) also
                    // passes, as in CheckHeight.
                    if (((remainingPaper.Value - (margin.Top + margin.Bottom)) + sizingThresholdInMM) >= jobObjectSize.Height || ((paperSize.Y - (margin.Top + margin.Bottom)) + sizingThresholdInMM) >= jobObjectSize.Height || paperSize.Y <= 0)
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a list of details about the possible feeders, if none are there the list is empty.
        /// </summary>
        /// <param name="jobPanel">The panel to check.</param>
        /// <param name="printer">The printer to check.</param>
        /// <param name="sizingThresholdInMM">The sizing threshold in millimeter.</param>
        /// <param name="maximumWastage">If this needs to be checked too.</param>
        /// <returns>List containing the media sizes which fit.</returns>
        public static IEnumerable<LantavoMediaSize> PossibleMediaSizes(this LantavoJobPanel jobPanel, LantavoPrinterInfo printer, double sizingThresholdInMM, double maximumWastage)
        {
            if (jobPanel == null)
            {
                throw new ArgumentNullException(nameof(jobPanel));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            var result = new List<LantavoMediaSize>();

            var jobArea = jobPanel.JobArea;

            if (jobArea != null)
            {
                var jobPanelAbsoluteOutputRect = jobPanel.ScaledAbsoluteOutputRectangle;
                if (jobPanelAbsoluteOutputRect != null)
                {
                    // A printer without a printable margin is treated as having a default margin.
                    var printerPrintableMargin = printer.PrinterMargin(LantavoMarginType.Printable);

                    if (printerPrintableMargin == null)
                    {
                        printerPrintableMargin = new LantavoMargin();
                    }

                    var possibleSizes = printer.PrinterStateInfo.MediaSizes.PossibleMediaSizes(printer.PrinterStateInfo.Feeders, jobPanel.JobArea.RequestedFeederType);
                    // First() throws when the panel has no job objects. The first object stands in
                    // for the panel's rotation setting.
                    result.AddRange(MediaSizesFittingBySize(jobPanelAbsoluteOutputRect, jobPanel.JobObjects.First(), possibleSizes, printerPrintableMargin, sizingThresholdInMM, maximumWastage));

                    var cutType = CorrespondingMediaCutType(jobPanel.JobArea.RequestedFeederType);

                    // When the feeder type has no cut type, sizes of all cut types are kept.
                    if (cutType != LantavoMediaCutType.Invalid)
                    {
                        result.RemoveAll(x => x.CutType != cutType);
                    }

                    // Only sizes marked as favourites are offered, and this filter runs last.
                    result.RemoveAll(x => x.IsFavorite == false);
                }
            }

            return result;
        }
    }
}
