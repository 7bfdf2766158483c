namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;

    /// <summary>
    /// Turns job objects into what a printer is sent: print objects, the print tasks they are printed in and
    /// the print set of a job.
    /// </summary>
    public static class LantavoEngineJobManagerStatic
    {
        /// <summary>
        /// The resolution (dpi) a print object of a page without a resolution of its own is laid out at.
        /// </summary>
        public const int DefaultPrintResolution = 600;

        /// <summary>
        /// Creates the print object of a job object of a panel for a printer: its numbers, its page, the
        /// area's and the panel's output rectangles, rotation, mirroring and placement.
        /// </summary>
        /// <param name="jobObject">The job object.</param>
        /// <param name="jobPanel">The panel of the job object.</param>
        /// <param name="printer">The printer.</param>
        /// <param name="hostPrinterSetting">The setting of the host printer.</param>
        /// <returns>The print object, or null without a job object or a panel.</returns>
        public static LantavoPrintObject CreatePrintObject(LantavoJobObject jobObject, LantavoJobPanel jobPanel, LantavoInstalledPrinter printer, LantavoHostPrinterSetting hostPrinterSetting)
        {
            if (jobObject == null || jobPanel == null)
            {
                return null;
            }
            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            var jobArea = jobPanel.JobArea;
            var jobPage = jobArea?.JobPage;
            var printObject = new LantavoPrintObject
            {
                Id = jobObject.Id,
                JobId = jobPage?.JobFile?.JobItem?.Id ?? 0,
                JobPanelId = jobPanel.Id,
                SetNumber = jobObject.SetNumber,
                CopyNumber = jobObject.CopyNumber,
                PageIndex = jobPage?.PageIndex ?? 0,
                PanelRectangle = jobPanel.ScaledAbsoluteOutputRectangle,
                AreaRectangle = jobArea?.AbsoluteRectangle,
                EffectiveRotation = jobArea?.EffectiveScalingPlacement?.OutputRotation ?? LantavoRotation.Undefined,
                Scaling = jobArea?.EffectiveScalingPlacement?.ScalingFactor ?? 1.0,
                Mirroring = jobArea?.Mirroring ?? default(LantavoMirroring),
                AnchorRoll = jobArea?.PlacementSetting?.AnchorRoll ?? LantavoAnchorRoll.Left,
                DoCropOnPrinterMargins = jobArea?.PlacementSetting?.DoCropOnPrinterMargins ?? false,
                RequestedFeederType = jobArea?.RequestedFeederType ?? default(LantavoFeederType),
                MediaSizeId = jobObject.UsedFeederMediaSizeId,
            };

            return printObject;
        }

        /// <summary>
        /// Gives a print object the layout of its job object: its page, the area's and the panel's output rectangles
        /// (the panel's position is where it is printed), rotation, scaling and anchor, the placement's white border
        /// and the print resolution (a raster page's own, otherwise <see cref="DefaultPrintResolution"/>).
        /// </summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="jobObject">The job object it is made of.</param>
        /// <param name="jobPanel">The panel laid out; null for the job object's own panel.</param>
        /// <param name="printer">The printer.</param>
        /// <param name="hostPrinterSetting">The setting of the host printer.</param>
        /// <param name="updateJobObjectStatus">Sets a job object's status (id, status, finish time).</param>
        /// <exception cref="ArgumentException">The panel has no output rectangle; the job object is then set to failed.</exception>
        public static void SetScalingPlacementToPrintObject(LantavoPrintObject printObject, LantavoJobObject jobObject, LantavoJobPanel jobPanel, LantavoInstalledPrinter printer, LantavoHostPrinterSetting hostPrinterSetting, Action<long, LantavoProcessingStatuses, DateTime?> updateJobObjectStatus)
        {
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }
            if (jobObject == null)
            {
                throw new ArgumentNullException(nameof(jobObject));
            }

            var layout = CreatePrintObject(jobObject, jobPanel ?? jobObject.JobPanel, printer, hostPrinterSetting)
                ?? throw new ArgumentNullException(nameof(jobPanel));
            if (layout.PanelRectangle == null || layout.PanelRectangle.Area == default(double))
            {
                updateJobObjectStatus?.Invoke(jobObject.Id, LantavoProcessingStatuses.StatusFailed, DateTime.Now);
                throw new ArgumentException("The panel of job object {0} has no output rectangle".ExceptionFormat(jobObject.Id));
            }

            printObject.JobPanelId = layout.JobPanelId;
            printObject.PageIndex = layout.PageIndex;
            printObject.PanelRectangle = layout.PanelRectangle;
            printObject.AreaRectangle = layout.AreaRectangle;
            printObject.PrintPosition = layout.PanelRectangle.Position;
            printObject.EffectiveRotation = layout.EffectiveRotation;
            printObject.Scaling = layout.Scaling;
            printObject.AnchorRoll = layout.AnchorRoll;
            printObject.WhiteBorder = (jobPanel ?? jobObject.JobPanel).JobArea?.PlacementSetting?.Border ?? printObject.WhiteBorder;

            var jobPage = (jobPanel ?? jobObject.JobPanel).JobArea?.JobPage;
            var rasterPageDetail = jobPage?.PageDetail as LantavoRasterPageDetail;
            printObject.PrintResolution = rasterPageDetail?.Resolution != null && rasterPageDetail.Resolution.HorizontalDpi > 0
                ? rasterPageDetail.Resolution
                : new LantavoResolution(DefaultPrintResolution);
        }

        /// <summary>
        /// Puts the print objects into print tasks, one task for each object in the order of set, page and copy;
        /// a task is as long as its object along the feed (its width when turned a quarter), at most the
        /// maximum image length where one is given.
        /// </summary>
        /// <param name="printObjects">The print objects.</param>
        /// <param name="jobItem">The job item they belong to.</param>
        /// <param name="maximumImageLength">The longest image the printer takes (0 for no limit).</param>
        /// <param name="workflowSetting">The workflow setting.</param>
        /// <returns>The print tasks in the order they are printed.</returns>
        public static List<LantavoPrintTask> CreatePrintTasks(IEnumerable<LantavoPrintObject> printObjects, LantavoJobItem jobItem, double maximumImageLength, LantavoWorkflowSetting workflowSetting)
        {
            if (printObjects == null)
            {
                throw new ArgumentNullException(nameof(printObjects));
            }

            var printTasks = new List<LantavoPrintTask>();
            foreach (var printObject in printObjects.OrderBy(x => x.SetNumber).ThenBy(x => x.PageIndex).ThenBy(x => x.CopyNumber))
            {
                var rectangle = printObject.PanelRectangle;
                var rotated = printObject.EffectiveRotation == LantavoRotation.Deg90 || printObject.EffectiveRotation == LantavoRotation.Deg270;
                var length = rectangle == null ? 0.0 : rotated ? rectangle.Size.Width : rectangle.Size.Height;
                if (maximumImageLength > 0.0)
                {
                    length = Math.Min(length, maximumImageLength);
                }

                var printTask = new LantavoPrintTask { Id = LantavoIdGenerator.NextInt64(), Height = length };
                printTask.PrintObjects.Add(printObject);
                printObject.PrintTask = printTask;
                printTasks.Add(printTask);
            }

            return printTasks;
        }

        /// <summary>
        /// Creates the print set of a job for a printer from its print tasks.
        /// </summary>
        /// <param name="printTasks">The print tasks in the order they are printed.</param>
        /// <param name="jobItem">The job item.</param>
        /// <param name="printerId">The id of the printer.</param>
        /// <param name="printObjectCount">How many print objects the tasks are made of.</param>
        /// <param name="workflowSetting">The workflow setting (the pause between sets).</param>
        /// <returns>The print set.</returns>
        public static LantavoPrintSet CreatePrintSet(IEnumerable<LantavoPrintTask> printTasks, LantavoJobItem jobItem, long printerId, int printObjectCount, LantavoWorkflowSetting workflowSetting)
        {
            if (printTasks == null)
            {
                throw new ArgumentNullException(nameof(printTasks));
            }
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            var printSet = new LantavoPrintSet
            {
                JobId = jobItem.Id,
                PrinterId = printerId,
                PrintTasks = printTasks.ToList(),
                DelayBetweenSets = workflowSetting?.DelayBetweenSets ?? TimeSpan.Zero,
            };

            var count = printSet.PrintTasks.Sum(x => x.PrintObjects.Count);
            if (count != printObjectCount)
            {
                LantavoTracer.TraceWarning("The print set of job {0} holds {1} print objects, not {2}.", jobItem.Id, count, printObjectCount);
            }

            return printSet;
        }

        /// <summary>
        /// The time a print set takes on a printer beyond the printing itself: the pauses between its sets (the
        /// printers give no feed rate the printing could be timed by).
        /// </summary>
        /// <param name="printSet">The print set.</param>
        /// <param name="printer">The printer.</param>
        /// <returns>The time.</returns>
        public static TimeSpan PrintingTime(this LantavoPrintSet printSet, LantavoInstalledPrinter printer)
        {
            if (printSet == null)
            {
                throw new ArgumentNullException(nameof(printSet));
            }
            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            var setCount = printSet.PrintTasks.SelectMany(x => x.PrintObjects).Select(x => x.SetNumber).Distinct().Count();
            return setCount > 1 ? TimeSpan.FromTicks(printSet.DelayBetweenSets.Ticks * (setCount - 1)) : TimeSpan.Zero;
        }
    }
}
