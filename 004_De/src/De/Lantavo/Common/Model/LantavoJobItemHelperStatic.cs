namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Reads what several job areas share and writes a setting into several job areas.
    /// </summary>
    public static class LantavoJobItemHelperStatic
    {
        /// <summary>
        /// Sets the colour space of colour management of every area.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="colorSpace">The colour space.</param>
        public static void PropagateColorManagementColorSpace(IEnumerable<LantavoJobArea> jobAreas, LantavoColorManagementColorSpace colorSpace)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.ColorManagementColorSpace = colorSpace;
            }
        }

        /// <summary>
        /// Applies a print quality preset (colour management and print-mode tag) to every area.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="preset">The preset.</param>
        public static void PropagateUnitaryPrintQualityPreset(IEnumerable<LantavoJobArea> jobAreas, LantavoPrintQualityPreset preset)
        {
            foreach (var jobArea in jobAreas)
            {
                if (jobArea.PrintQualitySetting != null)
                {
                    preset.ApplySettingTo(jobArea.PrintQualitySetting);
                }

                jobArea.PrintModeIdentifier.TagId = preset.PrintModeTagId;
            }
        }

        /// <summary>
        /// Writes the colour management values a unitary setting carries (intent, input profiles and
        /// flags) into every area; the areas keep their Lab and grey profiles.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="iccSetting">The colour management.</param>
        public static void PropagateUnitaryPrintQualitySettingIccSetting(IEnumerable<LantavoJobArea> jobAreas, LantavoIccSetting iccSetting)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                var icc = setting.IccSetting ?? (setting.IccSetting = new LantavoIccSetting());
                icc.RenderingIntent = iccSetting.RenderingIntent;
                icc.RgbUseEmbeddedProfile = iccSetting.RgbUseEmbeddedProfile;
                icc.RgbInputProfileId = iccSetting.RgbInputProfileId;
                icc.CmykUseEmbeddedProfile = iccSetting.CmykUseEmbeddedProfile;
                icc.CmykInputProfileId = iccSetting.CmykInputProfileId;
                icc.UseX3Profile = iccSetting.UseX3Profile;
                icc.UseFastColor = iccSetting.UseFastColor;
                icc.DisableColorManagementForDeviceCmyk = iccSetting.DisableColorManagementForDeviceCmyk;
                icc.EnableOverprint = iccSetting.EnableOverprint;
            }
        }

        /// <summary>
        /// Gives every area a copy of the Lab filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainLab(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainLab = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// Gives every area a copy of the RGB filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainRgb(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainRgb = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// Gives every area a copy of the grey filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainGray(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainGray = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// Gives every area a copy of the black and white filter chain.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="filterChain">The filter chain.</param>
        public static void PropagateUnitaryPrintQualitySettingFilterChainBlack(IEnumerable<LantavoJobArea> jobAreas, LantavoFilterChain filterChain)
        {
            foreach (var setting in PrintQualitySettings(jobAreas))
            {
                setting.FilterChainBlack = filterChain.DeepClone();
            }
        }

        /// <summary>
        /// The print quality the areas share: a value all areas agree on, null (an id -1) where they
        /// do not.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <returns>The shared setting, or null for no area.</returns>
        public static LantavoUnitaryPrintQualitySetting CalculateUnitaryPrintQualitySetting(IEnumerable<LantavoJobArea> jobAreas)
        {
            var settings = PrintQualitySettings(jobAreas ?? Enumerable.Empty<LantavoJobArea>()).ToList();
            if (settings.Count == 0)
            {
                return null;
            }

            var iccSettings = settings.Select(x => x.IccSetting ?? new LantavoIccSetting()).ToList();
            return new LantavoUnitaryPrintQualitySetting
            {
                ColorManagementColorSpace = Unitary(settings, x => x.ColorManagementColorSpace),
                FilterChainLab = UnitaryFilterChain(settings.Select(x => x.FilterChainLab)),
                FilterChainRgb = UnitaryFilterChain(settings.Select(x => x.FilterChainRgb)),
                FilterChainGray = UnitaryFilterChain(settings.Select(x => x.FilterChainGray)),
                FilterChainBlack = UnitaryFilterChain(settings.Select(x => x.FilterChainBlack)),
                UnitaryIccSetting = new LantavoUnitaryIccSetting
                {
                    RenderingIntent = Unitary(iccSettings, x => x.RenderingIntent) ?? default,
                    RgbUseEmbeddedProfile = Unitary(iccSettings, x => x.RgbUseEmbeddedProfile),
                    RgbInputProfileId = Unitary(iccSettings, x => x.RgbInputProfileId) ?? -1,
                    CmykUseEmbeddedProfile = Unitary(iccSettings, x => x.CmykUseEmbeddedProfile),
                    CmykInputProfileId = Unitary(iccSettings, x => x.CmykInputProfileId) ?? -1,
                    UseX3Profile = Unitary(iccSettings, x => x.UseX3Profile),
                    UseFastColor = Unitary(iccSettings, x => x.UseFastColor),
                    DisableColorManagementForDeviceCmyk = Unitary(iccSettings, x => x.DisableColorManagementForDeviceCmyk),
                    EnableOverprint = Unitary(iccSettings, x => x.EnableOverprint),
                },
            };
        }

        /// <summary>
        /// The panelling the areas share.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <returns>The shared panelling; its mode is null if the areas do not agree.</returns>
        public static LantavoUnitaryPanelSetting CalculateUnitaryPanelSetting(IEnumerable<LantavoJobArea> jobAreas)
        {
            var panelSettings = jobAreas.Select(x => x.PanelSetting ?? new LantavoPanelSetting()).ToList();
            return new LantavoUnitaryPanelSetting { HorizontalPanelMode = Unitary(panelSettings, x => x.HorizontalPanelMode) };
        }

        /// <summary>
        /// The finishing the areas share. Its folding is the areas' folding preset if they all name
        /// the same one and it is resolved; otherwise null.
        /// </summary>
        /// <param name="jobAreas">The areas.</param>
        /// <param name="providers">The providers of the client.</param>
        /// <returns>The shared finishing, or null for no area.</returns>
        public static LantavoFinishingSetting CalculateUnitaryFinishing(IEnumerable<LantavoJobArea> jobAreas, ILantavoProviders providers)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            var finishings = jobAreas.Select(x => x.Finishing ?? new LantavoFinishingSetting()).ToList();
            if (finishings.Count == 0)
            {
                return null;
            }

            var foldingId = Unitary(finishings, x => x.FoldingId);
            return new LantavoFinishingSetting
            {
                FoldingId = foldingId ?? 0,
                Folding = foldingId.HasValue && finishings.All(x => x.Folding != null) ? finishings[0].Folding : null,
                ExitTray = Unitary(finishings, x => x.ExitTray) ?? LantavoExitTrayLocation.Default,
            };
        }

        private static IEnumerable<LantavoPrintQualitySetting> PrintQualitySettings(IEnumerable<LantavoJobArea> jobAreas)
        {
            return jobAreas.Select(x => x.PrintQualitySetting).Where(x => x != null);
        }

        private static TValue? Unitary<TItem, TValue>(IList<TItem> items, Func<TItem, TValue> value)
            where TValue : struct
        {
            var first = value(items[0]);
            return items.All(x => value(x).Equals(first)) ? first : (TValue?)null;
        }

        private static LantavoFilterChain UnitaryFilterChain(IEnumerable<LantavoFilterChain> filterChains)
        {
            var chains = filterChains.ToList();
            if (chains.Any(x => x == null))
            {
                return null;
            }

            var first = Serialize(chains[0]);
            return chains.All(x => Serialize(x) == first) ? chains[0].DeepClone() : null;
        }

        private static string Serialize(LantavoFilterChain filterChain)
        {
            var serializer = new DataContractSerializer(typeof(LantavoFilterChain));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, filterChain);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Creates an empty job item with a new id: no files, the default accounting and print setting, visible.
        /// </summary>
        /// <returns>The new job item.</returns>
        public static LantavoJobItem CreateJobItemStructure()
        {
            return new LantavoJobItem { Id = LantavoIdGenerator.NextInt64() };
        }

        /// <summary>
        /// Creates the job file of a file of the file pool, named after its original file name, with one page
        /// for each of its pages made after the first page of the given template file.
        /// </summary>
        /// <param name="fileDetail">The file's details.</param>
        /// <param name="templateJobFile">The job file of a template the defaults are taken from.</param>
        /// <returns>The new job file.</returns>
        public static LantavoJobFile CreateJobFileStructure(LantavoFileDetail fileDetail, LantavoJobFile templateJobFile)
        {
            return CreateJobFileStructure(fileDetail, fileDetail?.OriginalFileName, templateJobFile);
        }

        /// <summary>
        /// Creates the job file of a file of the file pool, named after the given path, with one page for each
        /// of its pages made after the first page of the given template file.
        /// </summary>
        /// <param name="fileDetail">The file's details; null before they are known (a file the client is about to send),
        /// which gives a job file without pages.</param>
        /// <param name="filePath">The path (or name) of the file as the client gave it.</param>
        /// <param name="templateJobFile">The job file of a template the defaults are taken from.</param>
        /// <returns>The new job file.</returns>
        public static LantavoJobFile CreateJobFileStructure(LantavoFileDetail fileDetail, string filePath, LantavoJobFile templateJobFile)
        {
            if (templateJobFile == null)
            {
                throw new ArgumentNullException(nameof(templateJobFile));
            }

            var fileName = string.IsNullOrEmpty(filePath) ? fileDetail?.OriginalFileName : Path.GetFileName(filePath);
            var jobFile = new LantavoJobFile
            {
                Id = LantavoIdGenerator.NextInt64(),
                DisplayName = fileName,
                OriginalFileName = fileDetail?.OriginalFileName ?? fileName,
                FileFingerprint = fileDetail?.FileFingerprint,
                FileDetail = fileDetail,
                ScanSetting = templateJobFile.ScanSetting?.DeepClone(),
            };

            var templateJobPage = templateJobFile.JobPages.First();
            foreach (var pageDetail in fileDetail?.PageDetails ?? new List<LantavoPageDetail>())
            {
                var jobPage = CreateJobPageStructure(pageDetail, templateJobPage);
                jobPage.JobFile = jobFile;
                jobFile.JobPages.Add(jobPage);
            }

            return jobFile;
        }

        /// <summary>
        /// Creates the job page of a page of a file after a page of a template: its areas, panels and objects
        /// with the template's settings and new ids, its objects with the template's status (a scan template's are
        /// <see cref="LantavoProcessingStatuses.StampsAdded"/>), each area covering the page.
        /// </summary>
        /// <param name="pageDetail">The page's number and the file it is in.</param>
        /// <param name="templateJobPage">The page of a template the defaults are taken from.</param>
        /// <returns>The new job page.</returns>
        public static LantavoJobPage CreateJobPageStructure(LantavoPageDetail pageDetail, LantavoJobPage templateJobPage)
        {
            if (pageDetail == null)
            {
                throw new ArgumentNullException(nameof(pageDetail));
            }
            if (templateJobPage == null)
            {
                throw new ArgumentNullException(nameof(templateJobPage));
            }

            var jobPage = CloneDetached(templateJobPage);
            jobPage.PageIndex = pageDetail.PageIndex;
            jobPage.DisplayNumber = pageDetail.PageIndex + 1;
            jobPage.DisplayName = LantavoNewToolsPortable.InvariantFormat("Page {0}", jobPage.DisplayNumber);
            jobPage.Title = pageDetail.Title;
            foreach (var jobArea in jobPage.JobAreas)
            {
                if (pageDetail.Size != null)
                {
                    jobArea.AbsoluteRectangle = new LantavoMillimeterRectangle(0.0, 0.0, pageDetail.Size.Width, pageDetail.Size.Height);
                }
                foreach (var jobObject in jobArea.JobPanels.SelectMany(x => x.JobObjects))
                {
                    var templateStatus = jobObject.Status;
                    ResetJobObject(jobObject);
                    jobObject.Status = templateStatus;
                }
            }

            return jobPage;
        }

        /// <summary>
        /// Creates a template after a page of a job: a job item with new ids that has the job's kind, creator,
        /// priority, secure printing mode, collation, accounting and print setting (copies of them) and one file (with
        /// the scan setting of the page's file) holding a copy of the page, each of its panels with one object (set 0,
        /// copy 0, not yet processed).
        /// </summary>
        /// <param name="jobItem">The job.</param>
        /// <param name="jobPage">The page of the job the template's page is made after.</param>
        /// <returns>The template's job item.</returns>
        public static LantavoJobItem CreateTemplateFromJobPage(LantavoJobItem jobItem, LantavoJobPage jobPage)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }
            if (jobPage == null)
            {
                throw new ArgumentNullException(nameof(jobPage));
            }

            var templateJobItem = CreateJobItemStructure();
            templateJobItem.JobType = jobItem.JobType;
            templateJobItem.JobCreatorType = jobItem.JobCreatorType;
            templateJobItem.JobPriority = jobItem.JobPriority;
            templateJobItem.SecurePrintingMode = jobItem.SecurePrintingMode;
            templateJobItem.SetCollate = jobItem.SetCollate;
            templateJobItem.AccountingSetting = jobItem.AccountingSetting?.DeepClone() ?? new LantavoJobAccountingSetting();
            templateJobItem.PrintSetting = jobItem.PrintSetting?.DeepClone() ?? new LantavoPrintSetting();

            var templateJobFile = new LantavoJobFile
            {
                Id = LantavoIdGenerator.NextInt64(),
                JobItem = templateJobItem,
                DisplayName = string.Empty,
                OriginalFileName = string.Empty,
                FileFingerprint = string.Empty,
                ScanSetting = jobPage.JobFile?.ScanSetting?.DeepClone(),
            };
            templateJobItem.JobFiles.Add(templateJobFile);

            var templateJobPage = CloneDetached(jobPage);
            templateJobPage.JobFile = templateJobFile;
            templateJobFile.JobPages.Add(templateJobPage);
            foreach (var jobPanel in templateJobPage.JobAreas.SelectMany(x => x.JobPanels))
            {
                var jobObject = jobPanel.JobObjects.FirstOrDefault() ?? ConstructOneJobObject();
                ResetJobObject(jobObject);
                jobObject.SetNumber = 0;
                jobObject.CopyNumber = 0;
                jobObject.JobPanel = jobPanel;
                jobPanel.JobObjects.Clear();
                jobPanel.JobObjects.Add(jobObject);
            }

            return templateJobItem;
        }

        /// <summary>
        /// Creates a copy of a stored job item with new ids (nothing attached to a printer or a print task),
        /// to be submitted again; with <paramref name="onlyNotPrintedItems"/> the objects already printed are
        /// left out.
        /// </summary>
        /// <param name="jobItem">The stored job item.</param>
        /// <param name="onlyNotPrintedItems">Whether only the objects not yet printed are copied.</param>
        /// <returns>The copy.</returns>
        public static LantavoJobItem CreateJobItemStructureFromExisting(LantavoJobItem jobItem, bool onlyNotPrintedItems)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            var newJobItem = jobItem.DeepClone();
            newJobItem.Id = LantavoIdGenerator.NextInt64();
            foreach (var jobFile in newJobItem.JobFiles)
            {
                jobFile.Id = LantavoIdGenerator.NextInt64();
                foreach (var jobPage in jobFile.JobPages)
                {
                    jobPage.Id = LantavoIdGenerator.NextInt64();
                    foreach (var jobArea in jobPage.JobAreas)
                    {
                        jobArea.Id = LantavoIdGenerator.NextInt64();
                        foreach (var jobPanel in jobArea.JobPanels)
                        {
                            jobPanel.Id = LantavoIdGenerator.NextInt64();
                            if (onlyNotPrintedItems)
                            {
                                jobPanel.JobObjects.RemoveAll(x => x.Status.HasAny(LantavoProcessingStatuses.Printed));
                            }
                            foreach (var jobObject in jobPanel.JobObjects)
                            {
                                jobObject.Id = LantavoIdGenerator.NextInt64();
                                jobObject.FinishedAt = null;
                                jobObject.PrintTaskId = 0;
                                jobObject.AttachedTargetId = 0;
                            }
                        }
                    }
                }
            }

            return newJobItem;
        }

        /// <summary>
        /// Constructs one job object with a new id, not yet processed and not waiting for anything.
        /// </summary>
        /// <returns>The new job object.</returns>
        public static LantavoJobObject ConstructOneJobObject()
        {
            return new LantavoJobObject
            {
                Id = LantavoIdGenerator.NextInt64(),
                Status = LantavoProcessingStatuses.Undefined,
                WaitingReason = LantavoWaitingReasons.None,
            };
        }

        /// <summary>
        /// Gives every panel its objects of the further sets of the job (<see cref="LantavoPrintSetting.SetCount"/>):
        /// a set of which the panel has no object yet gets a copy of each object of the first set (set 0, one
        /// object for each copy the client gave), with its copy number, status and waiting reason. A set
        /// that has objects is kept as it is, so consolidating again changes nothing.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        public static void ConsolidateJobObjects(this LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            var setCount = jobItem.PrintSetting?.SetCount ?? 1;
            foreach (var jobPanel in jobItem.AllJobAreas().SelectMany(x => x.JobPanels))
            {
                var firstSet = jobPanel.JobObjects.Where(x => x.SetNumber == 0).OrderBy(x => x.CopyNumber).ToList();
                var order = jobPanel.JobObjects.Count == 0 ? 0 : jobPanel.JobObjects.Max(x => x.Order);
                for (var setNumber = 1; setNumber < setCount; setNumber++)
                {
                    if (jobPanel.JobObjects.Any(x => x.SetNumber == setNumber))
                    {
                        continue;
                    }

                    foreach (var template in firstSet)
                    {
                        var jobObject = ConstructOneJobObject();
                        jobObject.SetNumber = setNumber;
                        jobObject.CopyNumber = template.CopyNumber;
                        jobObject.Order = ++order;
                        jobObject.Status = template.Status;
                        jobObject.WaitingReason = template.WaitingReason;
                        jobObject.JobPanel = jobPanel;
                        jobPanel.JobObjects.Add(jobObject);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the panels of every area in order: each panel and object knows its parent, the panels are
        /// numbered, and each panel's output rectangle is worked out from its share of the area, the area's
        /// rectangle and the scaling factor. With <paramref name="recreatePanels"/> the panels of an area
        /// are first made again from its panel setting: as many strips of equal width as the setting
        /// counts where panels are made, otherwise one panel, each with the first panel's copies.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <param name="targetProvider">The targets (their host printer's width limits the panel width).</param>
        /// <param name="recreatePanels">Whether the panels are made again from the panel setting.</param>
        public static void ConsolidateJobPanels(this LantavoJobItem jobItem, ILantavoTargetProvider targetProvider, bool recreatePanels)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            foreach (var jobArea in jobItem.AllJobAreas())
            {
                if (recreatePanels)
                {
                    var panelSetting = jobArea.PanelSetting;
                    var count = panelSetting != null && (panelSetting.HorizontalPanelMode == LantavoPanelMode.Act || panelSetting.HorizontalPanelMode == LantavoPanelMode.Manual)
                        ? Math.Max(1, panelSetting.HorizontalCount)
                        : 1;
                    var copies = jobArea.JobPanels.FirstOrDefault()?.Copies ?? 1;
                    jobArea.JobPanels.Clear();
                    for (var index = 0; index < count; index++)
                    {
                        var jobPanel = new LantavoJobPanel
                        {
                            Id = LantavoIdGenerator.NextInt64(),
                            Copies = copies,
                            Rectangle = new LantavoMillimeterRectangle((double)index / count, 0.0, 1.0 / count, 1.0),
                        };
                        for (var copyNumber = 0; copyNumber < copies; copyNumber++)
                        {
                            var jobObject = ConstructOneJobObject();
                            jobObject.CopyNumber = copyNumber;
                            jobPanel.JobObjects.Add(jobObject);
                        }
                        jobArea.JobPanels.Add(jobPanel);
                    }
                }

                var areaRectangle = jobArea.AbsoluteRectangle ?? new LantavoMillimeterRectangle();
                var factor = jobArea.EffectiveScalingPlacement?.ScalingFactor ?? 1.0;
                var displayNumber = 0;
                foreach (var jobPanel in jobArea.JobPanels)
                {
                    jobPanel.JobArea = jobArea;
                    jobPanel.DisplayNumber = ++displayNumber;
                    jobPanel.DisplayName = LantavoNewToolsPortable.InvariantFormat("Panel {0}", jobPanel.DisplayNumber);
                    var rectangle = jobPanel.Rectangle ?? new LantavoMillimeterRectangle(0.0, 0.0, 1.0, 1.0);
                    jobPanel.ScaledAbsoluteOutputRectangle = new LantavoMillimeterRectangle(
                        areaRectangle.Size.Width * rectangle.Position.Left * factor,
                        areaRectangle.Size.Height * rectangle.Position.Top * factor,
                        areaRectangle.Size.Width * rectangle.Size.Width * factor,
                        areaRectangle.Size.Height * rectangle.Size.Height * factor);
                    foreach (var jobObject in jobPanel.JobObjects)
                    {
                        jobObject.JobPanel = jobPanel;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the job-wide settings of a template's job item into a job item: its type, priority, secure
        /// printing mode, accounting and print setting (copies of them); the files stay the job's own.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <param name="templateJobItem">The job item of the template.</param>
        public static void FillJobItemFromJobTemplate(this LantavoJobItem jobItem, LantavoJobItem templateJobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }
            if (templateJobItem == null)
            {
                throw new ArgumentNullException(nameof(templateJobItem));
            }

            jobItem.JobType = templateJobItem.JobType;
            jobItem.JobPriority = templateJobItem.JobPriority;
            jobItem.SecurePrintingMode = templateJobItem.SecurePrintingMode;
            jobItem.AccountingSetting = templateJobItem.AccountingSetting?.DeepClone() ?? new LantavoJobAccountingSetting();
            jobItem.PrintSetting = templateJobItem.PrintSetting?.DeepClone() ?? new LantavoPrintSetting();
        }

        /// <summary>
        /// Takes a job's settings into a template: the job's own settings, the scan setting of the reference file
        /// (the reference page's file, or the job's last file) and the area settings of the reference page (the
        /// job's last page when none is given) for every area of the template. The template keeps its kind, files and
        /// targets.
        /// </summary>
        /// <param name="templateJobItem">The template's job item.</param>
        /// <param name="jobItem">The job.</param>
        /// <param name="referenceFile">The file whose scan setting is taken, or null.</param>
        /// <param name="referencePage">The page whose area settings are taken, or null.</param>
        public static void UpdateJobTemplateFromJobItem(LantavoJobItem templateJobItem, LantavoJobItem jobItem, LantavoJobFile referenceFile, LantavoJobPage referencePage)
        {
            if (templateJobItem == null)
            {
                throw new ArgumentNullException(nameof(templateJobItem));
            }
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            templateJobItem.JobPriority = jobItem.JobPriority;
            templateJobItem.SecurePrintingMode = jobItem.SecurePrintingMode;
            templateJobItem.SetCollate = jobItem.SetCollate;
            templateJobItem.AccountingSetting = jobItem.AccountingSetting?.DeepClone() ?? new LantavoJobAccountingSetting();
            templateJobItem.PrintSetting = jobItem.PrintSetting?.DeepClone() ?? new LantavoPrintSetting();

            referencePage = referencePage ?? jobItem.AllJobPages().LastOrDefault();
            referenceFile = referenceFile ?? referencePage?.JobFile ?? jobItem.JobFiles.LastOrDefault();
            if (referenceFile?.ScanSetting != null)
            {
                foreach (var jobFile in templateJobItem.JobFiles)
                {
                    jobFile.ScanSetting = referenceFile.ScanSetting.DeepClone();
                }
            }

            var source = referencePage?.JobAreas.FirstOrDefault();
            if (source == null)
            {
                return;
            }

            foreach (var jobArea in templateJobItem.AllJobAreas())
            {
                jobArea.PrintQualitySetting = source.PrintQualitySetting?.DeepClone();
                jobArea.PrintSetting = source.PrintSetting?.DeepClone();
                jobArea.PanelSetting = source.PanelSetting?.DeepClone();
                jobArea.Finishing = source.Finishing?.DeepClone();
                jobArea.ScalingSetting = source.ScalingSetting?.DeepClone();
                jobArea.PlacementSetting = source.PlacementSetting?.DeepClone();
                jobArea.HpglSetting = source.HpglSetting?.DeepClone();
                jobArea.PsSetting = source.PsSetting?.DeepClone();
                jobArea.TechnicalLabel = source.TechnicalLabel?.DeepClone();
                jobArea.UserRotation = source.UserRotation;
                jobArea.Mirroring = source.Mirroring;
                jobArea.ImageEnhancement = source.ImageEnhancement;
                jobArea.StampId = source.StampId;
            }
        }

        private static LantavoJobPage CloneDetached(LantavoJobPage jobPage)
        {
            // The clone follows the references: without its file the page's clone takes nothing of the job.
            var jobFile = jobPage.JobFile;
            jobPage.JobFile = null;
            try
            {
                var clone = jobPage.DeepClone();
                clone.Id = LantavoIdGenerator.NextInt64();
                foreach (var jobArea in clone.JobAreas)
                {
                    jobArea.Id = LantavoIdGenerator.NextInt64();
                    jobArea.JobPage = clone;
                    foreach (var jobPanel in jobArea.JobPanels)
                    {
                        jobPanel.Id = LantavoIdGenerator.NextInt64();
                        jobPanel.JobArea = jobArea;
                        foreach (var jobObject in jobPanel.JobObjects)
                        {
                            jobObject.JobPanel = jobPanel;
                        }
                    }
                }
                return clone;
            }
            finally
            {
                jobPage.JobFile = jobFile;
            }
        }

        private static void ResetJobObject(LantavoJobObject jobObject)
        {
            jobObject.Id = LantavoIdGenerator.NextInt64();
            jobObject.Status = LantavoProcessingStatuses.Undefined;
            jobObject.WaitingReason = LantavoWaitingReasons.None;
            jobObject.FinishedAt = null;
            jobObject.PrintTaskId = 0;
            jobObject.AttachedTargetId = 0;
        }
    }
}
