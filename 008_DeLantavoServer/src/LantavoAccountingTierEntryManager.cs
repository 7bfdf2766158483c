/*
 * Manages the server's accounting tiers on top of the generic preset manager: each tier is a
 * coverage band, from a minimum to a maximum percentage, for black-and-white, color or a single
 * monochrome colorant. The constructor loads a flag from an XML file beside the database, and
 * setting EulaApproved writes it back. Initialize lets the base class load its list, then tries
 * once to import tiers from an external app config file, turning them into name and boundary
 * changes and deleting the file afterwards. ApplyTierChanges checks a change set against the
 * active entries before ApplyChange copies system tiers to user tiers, renames entries, moves
 * boundaries and raises TiersChanged.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;

namespace De.Lantavo.Server
{
    public class LantavoAccountingTierEntryManager : LantavoPresetManager<LantavoAccountingTierEntry>, ILantavoAccountingTierEntryManager
    {
        /// <summary>
        /// The constructor joins this file name with the server's database directory to build the
        /// path that ReadSetting and WriteSetting use.
        /// </summary>
        public const string TIER_SETTING_FILE_NAME = "accountingtier_setting.xml";

        private readonly string _tierSettingFilePath;
        /// <summary>
        /// Fixed absolute path that only TryReadTiersFromConfig uses; once the file exists, it is
        /// read and then deleted during Initialize.
        /// </summary>
        private const string _pathToPersistedDorrelorTiersSetings = @"F:\PrintManagementData\PrintManagementService\Resource\LantavoServerService.exe.config";

        private bool _eulaApproved;
        public bool EulaApproved
        {
            get => _eulaApproved;
            set
            {
                // Assigning the current value again does not rewrite the file. Because ReadSetting
                // assigns through this property, loading a stored true (default false) writes the
                // file back once.
                if (value != _eulaApproved)
                {
                    _eulaApproved = value;
                    WriteSetting();
                }
            }
        }

        public LantavoAccountingTierEntryManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.AccountingTierEntries, "accounting_tiers.xml", sessionManager, settingManager)
        {
            // The base constructor has already run when this line executes, so SettingManager is
            // available here.
            _tierSettingFilePath = System.IO.Path.Combine(SettingManager.ServerSetting.DatabaseDirectory, TIER_SETTING_FILE_NAME);
            // Must come after the path is set, since ReadSetting reads from _tierSettingFilePath.
            ReadSetting();
        }

        /// <summary>
        /// Seeds seven system tiers in three groups: black-and-white 0–10 and 10–100, color 0–10,
        /// 10–50 and 50–400, and cyan 0–10 and 10–100. Within each group one tier's maximum is the
        /// next tier's minimum, and each group's top value (100 or 400) matches the cap that
        /// BoundaryChangeValid places on the last boundary.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
            }

            #region Create the standard tiers, if they were not already created.

            // BW Line till 10%
            LantavoAccountingTierEntry t1 = new LantavoAccountingTierEntry
            {
                Id = 1,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = false,
                MinimumCoverage = 0,
                MaximumCoverage = 10,
            }.SetLocalizedDisplayName(string.Empty, "BW Line");
            // The fixed ids 1–7 are the ids that name changes must match while these system
            // entries are still active.
            SystemUserList.AddListEntry(t1);

            // BW High Density till 100%
            LantavoAccountingTierEntry t2 = new LantavoAccountingTierEntry
            {
                Id = 2,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = false,
                MinimumCoverage = 10,
                MaximumCoverage = 100,
            }.SetLocalizedDisplayName(string.Empty, "BW High Density");
            SystemUserList.AddListEntry(t2);

            // Color Line till 10%
            LantavoAccountingTierEntry t3 = new LantavoAccountingTierEntry
            {
                Id = 3,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = true,
                MinimumCoverage = 0,
                MaximumCoverage = 10,
            }.SetLocalizedDisplayName(string.Empty, "Color Line");
            SystemUserList.AddListEntry(t3);

            // Color Low Density till 50%
            LantavoAccountingTierEntry t4 = new LantavoAccountingTierEntry
            {
                Id = 4,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = true,
                MinimumCoverage = 10,
                MaximumCoverage = 50,
            }.SetLocalizedDisplayName(string.Empty, "Color Low Density");
            SystemUserList.AddListEntry(t4);

            // Color High Density
            LantavoAccountingTierEntry t5 = new LantavoAccountingTierEntry
            {
                Id = 5,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = true,
                MinimumCoverage = 50,
                MaximumCoverage = 400,
            }.SetLocalizedDisplayName(string.Empty, "Color High Density");
            SystemUserList.AddListEntry(t5);

            // Cyan Line till 10%
            LantavoAccountingTierEntry t6 = new LantavoAccountingTierEntry
            {
                Id = 6,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = false,
                MonochromeColorant = LantavoColorantColor.Cyan,
                MinimumCoverage = 0,
                MaximumCoverage = 10,
            }.SetLocalizedDisplayName(string.Empty, "Cyan Line");
            // Setting MonochromeColorant to Cyan puts these two tiers in their own group, because
            // the boundary checks and ApplyChange pick non-color tiers by colorant.
            SystemUserList.AddListEntry(t6);

            // Cyan High Density till 100%
            LantavoAccountingTierEntry t7 = new LantavoAccountingTierEntry
            {
                Id = 7,
                IsActive = true,
                TagType = LantavoTagType.System,
                IsColor = false,
                MonochromeColorant = LantavoColorantColor.Cyan,
                MinimumCoverage = 10,
                MaximumCoverage = 100,
            }.SetLocalizedDisplayName(string.Empty, "Cyan High Density");
            SystemUserList.AddListEntry(t7);

            #endregion
        }

        /// <summary>
        /// The base class initializes first, so ActiveListEntries are loaded before the imported
        /// tiers are validated against them. Only InvalidOperationException is caught here, and the
        /// boolean result of the import is ignored.
        /// </summary>
        public override void Initialize(bool doCheckList)
        {
            base.Initialize(doCheckList);
            try
            {
                TryReadTiersFromConfig();
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoTracer.TraceWarning("Could not restore Dorrelor Tiers settings.");
            }
        }

        /// <summary>
        /// The client "epona" used to apply AccountingTiers over the occassionally deleted config file. This method
        /// accesses this config file in order to restore the (newly synchronized) AccountingTiers from server.
        /// </summary>
        private bool TryReadTiersFromConfig()
        {
            // Stays false unless the file exists, exactly five tiers parse, and ApplyTierChanges
            // accepts the resulting change set.
            bool tiersRestored = false;

            if (File.Exists(_pathToPersistedDorrelorTiersSetings))
            {
                // Keys Tier1, Tier2 and so on are read in order, and the tier number also becomes
                // the entry Id. For example, if Tier1 to Tier5 are present and Tier6 is missing,
                // five entries with ids 1–5 are collected.
                int tier = 1;
                List<LantavoAccountingTierEntry> tiers = new List<LantavoAccountingTierEntry>();

                Configuration mappedConfig = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = _pathToPersistedDorrelorTiersSetings },
                    ConfigurationUserLevel.None);

                string tierSetting;
                do
                {
                    try
                    {
                        // A missing key yields null through the null-conditional, which ends the
                        // loop in the else branch.
                        tierSetting = mappedConfig.AppSettings.Settings[$"Tier{tier}"]?.Value;

                        // parts[0] becomes the display name, parts[1] the color flag and parts[2]
                        // the maximum coverage, parsed with invariant culture so "10.5" works in
                        // any locale. A value with fewer than three parts throws, and the catch
                        // below stops reading while keeping the tiers already collected.
                        if (!string.IsNullOrWhiteSpace(tierSetting))
                        {
                            // "Bw line,false,10"
                            var parts = tierSetting.Split(',');

                            // These are all active tiers. Epona used not to display "LineOfFifty" deactivated tiers.
                            tiers.Add(new LantavoAccountingTierEntry
                            {
                                Id = tier,
                                IsActive = true,
                                IsVisible = true,
                                TagType = LantavoTagType.System,
                                IsColor = Convert.ToBoolean(parts[1], CultureInfo.InvariantCulture),
                                MaximumCoverage = Convert.ToDouble(parts[2], CultureInfo.InvariantCulture),
                                DisplayName = parts[0],
                                LocalizationKey = string.Empty,
                            });

                            // Only advanced after a successful parse, so ids stay consecutive with
                            // no gaps.
                            tier++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A malformed entry ends the scan instead of failing Initialize, because
                        // the exception is only traced here.
                        LantavoTracer.TraceException(ex);
                        break;
                    }
                }
                while (!string.IsNullOrEmpty(tierSetting));

                // Any count other than five skips the restore completely, yet the file is still
                // deleted below.
                if (tiers.Count == 5)
                {
                    // OrderBy is a stable sort, so entries with equal Order keep the order in
                    // which they were read from the file.
                    List<LantavoAccountingTierEntry> colorTiers = tiers
                        .Where(x => x.IsColor)
                        .OrderBy(x => x.Order)
                        .ToList();

                    // Non-color entries go into this group only if their MonochromeColorant equals
                    // Black, and the boundary change built from them carries that colorant.
                    List<LantavoAccountingTierEntry> mltiers = tiers
                        .Where(x => !x.IsColor && x.MonochromeColorant == LantavoColorantColor.Black)
                        .OrderBy(x => x.Order)
                        .ToList();

                    LantavoAccountingTiersChanges restoredTierChanges = new LantavoAccountingTiersChanges();
                    // Both groups go into one change set, so the whole restore is validated and
                    // applied as a single unit.
                    CreateChanges(colorTiers, restoredTierChanges);
                    CreateChanges(mltiers, restoredTierChanges);

                    tiersRestored = ApplyTierChanges(restoredTierChanges);
                }

                // Remove the config file to prevent epona from subsequently overwriting tiers.
                try
                {
                    // The delete runs whether or not the restore succeeded, so the file is read at
                    // most once if the delete works.
                    File.Delete(_pathToPersistedDorrelorTiersSetings);
                }
                catch (Exception)
                {
                    LantavoTracer.TraceWarning("The file to restore the Dorrelor Tiers settings couldn't be deleted {path}. New Dorrelor Tiers settings will be overwriten by the restored ones until the file is deleted.", _pathToPersistedDorrelorTiersSetings);
                }
            }

            return tiersRestored;
        }

        /// <summary>
        /// For each tier, any earlier name change with the same Id is replaced, so the last
        /// occurrence wins. One boundary change is then added for the group, built from every
        /// tier's maximum except the last. For example, color tiers with maxima 10, 50 and 400 give
        /// boundaries [10, 50]. An empty list adds no boundary change.
        /// </summary>
        private void CreateChanges(List<LantavoAccountingTierEntry> tiers, LantavoAccountingTiersChanges changes)
        {
            foreach (LantavoAccountingTierEntry tierEntry in tiers)
            {
                LantavoAccountingTiersNameChanges oldName = changes.NameChanges.FirstOrDefault(x => x.Id == tierEntry.Id);
                if (oldName != null)
                {
                    changes.NameChanges.Remove(oldName);
                }

                changes.NameChanges.Add(new LantavoAccountingTiersNameChanges
                {
                    Id = tierEntry.Id,
                    DisplayName = tierEntry.DisplayName,
                });
            }

            LantavoAccountingTierEntry firstTier = tiers.FirstOrDefault();
            if (firstTier != null)
            {
                var tierBoundaries = new LantavoAccountingTiersBoundaryChanges
                {
                    IsColor = firstTier.IsColor,
                    MonochromeColorant = firstTier.MonochromeColorant,
                };
                // The last tier's maximum is dropped because ApplyChange keeps the top tier's own
                // maximum and moves only its minimum.
                tierBoundaries.Boundaries.ClearAndAdd(tiers.Take(tiers.Count - 1).Select(x => x.MaximumCoverage));
                changes.BoundaryChanges.Add(tierBoundaries);
            }

        }

        /// <summary>
        /// A missing file leaves EulaApproved at its default. Only deserialization errors are
        /// caught, so any other exception propagates out of the constructor.
        /// </summary>
        private void ReadSetting()
        {
            if (File.Exists(_tierSettingFilePath))
            {
                try
                {
                    LantavoTracer.TraceInfo($"Using setting file '{_tierSettingFilePath}'.");
                    LantavoAccountingTierSetting setting = LantavoXmlManager.DeserializeFrom<LantavoAccountingTierSetting>(_tierSettingFilePath);

                    // Goes through the property setter, so a value that differs from the current
                    // one is immediately written back by WriteSetting.
                    EulaApproved = setting.EulaApproved;
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    LantavoTracer.TraceException(e, "An exception occurred during {Action}.", nameof(ReadSetting));
                }
            }
        }

        /// <summary>
        /// Rewrites the whole settings file from the current property value. Any exception other
        /// than SerializationException propagates to the setter's caller.
        /// </summary>
        private void WriteSetting()
        {
            try
            {
                LantavoTracer.TraceInfo($"Using setting file '{_tierSettingFilePath}'.");
                LantavoAccountingTierSetting setting = new LantavoAccountingTierSetting
                {
                    EulaApproved = EulaApproved,
                };

                LantavoXmlManager.SerializeInto(_tierSettingFilePath, setting);
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                LantavoTracer.TraceException(e, "An exception occurred during {Action}.", nameof(WriteSetting));
            }
        }


        /// <summary>
        /// Every boundary and name change is checked without stopping early. If any check fails,
        /// nothing is applied and false is returned, and a null change set is rejected the same
        /// way.
        /// </summary>
        public bool ApplyTierChanges(LantavoAccountingTiersChanges tierChanges)
        {
            bool isValid = true;

            if (tierChanges == null)
            {
                LantavoTracer.TraceWarning("Rejecting invalid accounting tier settings.");
                return false;
            }
            // validate boundary changes
            foreach (LantavoAccountingTiersBoundaryChanges boundaryChange in tierChanges.BoundaryChanges)
            {
                if (!BoundaryChangeValid(boundaryChange))
                {
                    isValid = false;
                }
            }

            // validate name changes
            foreach (LantavoAccountingTiersNameChanges nameChange in tierChanges.NameChanges)
            {
                // A name change must target an Id among the active entries, so an Id that exists
                // only on an inactive entry is rejected.
                if (!ActiveListEntries.Any(x => x.Id == nameChange.Id))
                {
                    isValid = false;
                }
            }

            if (isValid)
            {
                ApplyChange(tierChanges);
            }
            else
            {
                LantavoTracer.TraceWarning("Rejecting invalid accounting tier settings.");
            }

            return isValid;
        }

        /// <summary>
        /// Valid when the boundaries are strictly increasing and above 0, the last one is below 400
        /// for color or below 100 otherwise, and their count is one less than the active tiers in
        /// the group. With three active color tiers, [10, 50] passes, [10, 10] fails the ordering
        /// check and [10, 400] fails the cap. An empty list passes only when the group has exactly
        /// one active tier.
        /// </summary>
        public bool BoundaryChangeValid(LantavoAccountingTiersBoundaryChanges boundaryChange)
        {
            if (boundaryChange == null)
            {
                throw new ArgumentNullException(nameof(boundaryChange));
            }

            bool isValid = true;

            double lastValue = 0;
            foreach (double value in boundaryChange.Boundaries)
            {
                isValid &= value > lastValue;
                lastValue = value;
            }

            if (boundaryChange.IsColor)
            {
                isValid &= lastValue < 400;
            }
            else
            {
                isValid &= lastValue < 100;
            }

            if (boundaryChange.IsColor)
            {
                // Color tiers are counted regardless of MonochromeColorant, while non-color tiers
                // are counted per colorant.
                isValid &= boundaryChange.Boundaries.Count == ActiveListEntries.Count(x => x.IsColor) - 1;
            }
            else
            {
                isValid &= boundaryChange.Boundaries.Count == ActiveListEntries.Count(x => !x.IsColor && x.MonochromeColorant == boundaryChange.MonochromeColorant) - 1;
            }

            return isValid;
        }

        /// <summary>
        /// Runs in three phases: convert system tiers to user tiers, apply names, then redistribute
        /// boundaries. Each save goes through AddUpdatePresetInternal inside the write lock, and
        /// the lock is released in finally even if a save throws.
        /// </summary>
        private void ApplyChange(LantavoAccountingTiersChanges changeRequest)
        {
            if (changeRequest == null)
            {
                throw new ArgumentNullException(nameof(changeRequest));
            }

            bool doChange = false;

            // If any active entry is a system entry, every active system entry gets a user copy
            // and the original is saved as inactive. The later phases then work on the user
            // copies, which are now the active entries.
            if (ActiveListEntries.Any(x => x.TagType == LantavoTagType.System))
            {
                // the current over/under tiers are System entries, therefore copy them to  user entries
                ReaderWriterLock.EnterWriteLock();
                try
                {
                    var systemPresets = ActiveListEntries.Where(x => x.TagType == LantavoTagType.System)
                        .ToList();
                    foreach (var preset in systemPresets)
                    {
                        // create a user entry from the current preset
                        var copy = preset.DeepClone();
                        copy.Id = -1;
                        copy.UserSid = string.Empty;
                        copy.TagType = LantavoTagType.User;

                        // save the user entry
                        var savedCopyResult = AddUpdatePresetInternal(copy);

                        // deactivate the preset
                        copy = preset.DeepClone();
                        copy.IsActive = false;
                        AddUpdatePresetInternal(copy);

                        // adjust name changes so they are applied on the new entries
                        foreach (var nameChange in changeRequest.NameChanges.Where(x => x.Id == preset.Id))
                        {
                            // Name changes that targeted the system entry now point to the saved
                            // user copy's Id, taken from Item3, so the rename lands on the entry
                            // that stays active.
                            nameChange.Id = savedCopyResult.Item3.Id;
                        }
                    }
                }
                finally
                {
                    ReaderWriterLock.ExitWriteLock();
                }

                // Set unconditionally, so converting system tiers alone is enough to raise
                // TiersChanged.
                doChange = true;
            }

            // apply name changes
            foreach (var nameChange in changeRequest.NameChanges)
            {
                // If no entry is found for the Id, the name change is skipped without an error.
                LantavoAccountingTierEntry entry = FindAllListEntryById(nameChange.Id);
                if (entry != null)
                {
                    LantavoAccountingTierEntry updatingEntry = entry.DeepClone();
                    updatingEntry.DisplayName = nameChange.DisplayName;
                    ReaderWriterLock.EnterWriteLock();
                    try
                    {
                        var savedCopyResult = AddUpdatePresetInternal(updatingEntry);
                        // Item1 of each save result is ORed into doChange, so the event fires if
                        // any save reports it.
                        doChange |= savedCopyResult.Item1;
                    }
                    finally
                    {
                        ReaderWriterLock.ExitWriteLock();
                    }
                }
            }

            // apply boundary changes
            foreach (var boundaryChange in changeRequest.BoundaryChanges)
            {
                // The group is chosen the same way as in BoundaryChangeValid and ordered by
                // MinimumCoverage, so the boundaries are assigned from the lowest band upward.
                var availableEntries = ActiveListEntries
                    .Where(x => x.IsColor == boundaryChange.IsColor);

                if (!boundaryChange.IsColor)
                {
                    availableEntries = availableEntries.Where(x => x.MonochromeColorant == boundaryChange.MonochromeColorant);
                }

                availableEntries = availableEntries
                    .OrderBy(x => x.MinimumCoverage)
                    .ToList();

                // If the group size does not match the boundary count plus one, the group is
                // skipped without any message.
                if (availableEntries.Count() == boundaryChange.Boundaries.Count + 1)
                {
                    ReaderWriterLock.EnterWriteLock();
                    try
                    {
                        double lastBoundary = 0;
                        LantavoAccountingTierEntry newEntry = null;
                        // Each tier except the last runs from the previous boundary to its own.
                        // For example, tiers 0–10, 10–50 and 50–400 with boundaries [20, 60]
                        // become 0–20, 20–60 and 60–400.
                        for (int i = 0; i < boundaryChange.Boundaries.Count; i++)
                        {
                            newEntry = availableEntries.ElementAt(i).DeepClone();
                            newEntry.MinimumCoverage = lastBoundary;
                            newEntry.MaximumCoverage = boundaryChange.Boundaries.ElementAt(i);

                            var savedCopyResult = AddUpdatePresetInternal(newEntry);
                            doChange |= savedCopyResult.Item1;

                            lastBoundary = newEntry.MaximumCoverage;
                        }

                        LantavoAccountingTierEntry lastEntry = availableEntries.Last().DeepClone();
                        // The last tier keeps its own maximum and only its minimum moves. With no
                        // boundaries it starts at 0.
                        lastEntry.MinimumCoverage = newEntry?.MaximumCoverage ?? lastBoundary;

                        var savedLastEntry = AddUpdatePresetInternal(lastEntry);
                        doChange |= savedLastEntry.Item1;
                    }
                    finally
                    {
                        ReaderWriterLock.ExitWriteLock();
                    }
                }
            }

            // TiersChanged is raised at most once per call, however many entries changed.
            if (doChange)
            {
                OnTiersChanged();
            }
        }

        /// <summary>
        /// Raised after ApplyChange saves tier changes, including imports made during Initialize.
        /// </summary>
        public event EventHandler<EventArgs> TiersChanged;

        protected void OnTiersChanged(EventArgs e)
        {
            // Once the manager is disposed, no event is raised.
            if (Disposed)
            {
                return;
            }

            LantavoNewToolsPortable.Raise(TiersChanged, this, e);
        }

        /// <summary>
        /// Convenience overload that raises the event with empty arguments.
        /// </summary>
        private void OnTiersChanged()
        {
            OnTiersChanged(EventArgs.Empty);
        }
    }
}
