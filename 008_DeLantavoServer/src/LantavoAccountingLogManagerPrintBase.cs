using CsvHelper;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;

namespace De.Lantavo.Server {
    /// <summary>
    /// Server class providing information/data for accounting tiers.
    /// </summary>
    public abstract class LantavoAccountingLogManagerPrintBase : LantavoAccountingLogManagerBase, IDisposable {
        #region fields

        /// <summary>
        /// Prefix added to the relative names of StatInfo files, which keeps them apart from
        /// work-directory files of the same name.
        /// </summary>
        protected const string STAT_INFO_NAME = "StatInfo";

        /// <summary>
        /// Flag controlling if data is available in <see cref="_accountingTierInfoCache"/>.
        /// </summary>
        private bool _accountingTierInfoCacheInitialized;

        /// <summary>
        /// List of Accounting data per tier end of last month.
        /// </summary>
        private BlockingCollection<LantavoAccountingTierInfo> _accountingTierInfoCache = new BlockingCollection<LantavoAccountingTierInfo>();

        /// <summary>
        /// Locking object for <see cref="_accountingTierInfoCache"/>.
        /// </summary>
        private readonly object _accountingTierInfoCacheLock = new object();

        /// <summary>
        /// Guards AccumulatedAccountingTierInfo while it is copied for readers and rebuilt.
        /// </summary>
        private readonly object _accumulatedAccountingTierInfoLock = new object();

        /// <summary>
        /// Directory that can be used to retrieve other information.
        /// </summary>
        protected string StatInfoDirectory { get; set; }
        #endregion fields

        #region properties
        /// <summary>
        /// Flag to check if singleton has been initialized or not.
        /// </summary>
        public bool Initialized { get; protected set; }
        /// <summary>
        /// TierManager that can be used to retrieve the list of tiers and the <see cref="LantavoAccountingTierEntry"/> object that is responsible for the accounting.
        /// </summary>
        protected ILantavoAccountingTierEntryManager AccountingTierManager { get; private set; }
        /// <summary>
        /// A manager for <see cref="LantavoSession"/> entries.
        /// </summary>
        protected ILantavoSessionManager SessionManager { get; }
        /// <summary>
        /// The accumulated accounting tier info data.
        /// </summary>
        protected List<LantavoAccountingTierInfo> AccumulatedAccountingTierInfo { get; } = new List<LantavoAccountingTierInfo>();
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAccountingLogManagerPrintBase"/> class.
        /// </summary>
        /// <param name="userAccountingManager">An <see cref="ILantavoUserAccountingProvider"/> to be used by the created instance.</param>
        /// <param name="accountingTierManager">A <see cref="ILantavoAccountingTierEntryManager"/> to be used by the created instance.</param>
        /// <param name="sessionManager">A manager for <see cref="LantavoSession"/> entries.</param>
        /// <exception cref="ArgumentNullException">Thrown if a parameter is <c>null</c>.</exception>
        protected LantavoAccountingLogManagerPrintBase(ILantavoUserAccountingProvider userAccountingManager,
                                                   ILantavoAccountingTierEntryManager accountingTierManager,
                                                   ILantavoSessionManager sessionManager) : base(userAccountingManager) {
            AccountingTierManager = accountingTierManager ?? throw new ArgumentNullException(nameof(accountingTierManager));
            SessionManager        = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));

            // The handler drops the cache whenever the tiers change, because the buckets are keyed
            // by tier.
            AccountingTierManager.TiersChanged += AccountingTierProvider_EntriesChanged;
        }
        #endregion constructor

        #region methods
        /// <summary>
        /// Retrieves Accounting Tier information for all tiers.
        /// </summary>
        /// <param name="startDate">Start date from which the data should be retrieved.</param>
        /// <returns>The retrieved <see cref="LantavoAccountingTierInfo"/> data for the given <paramref name="startDate"/>. This may be <c>null</c>.</returns>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Initialized"/> is set to <c>false</c>.</exception>
        public IEnumerable<LantavoAccountingTierInfo> RetrieveAccountingTierInfo(DateTime startDate) {
            if (!Initialized) {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // With an end of MaxValue the cache is filtered only by the first of startDate's
            // month. Entries whose StartDate is MinValue are dropped from the result.
            return DoRetrieveAccountingTierInfo(startDate, DateTime.MaxValue)?.Where(x => x.StartDate > DateTime.MinValue);
        }
        /// <summary>
        /// Retrieves the accumulated Accounting Tier information for all months.
        /// </summary>
        /// <returns>The accumulated <see cref="LantavoAccountingTierInfo"/> data.</returns>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Initialized"/> is set to <c>false</c>.</exception>
        public IEnumerable<LantavoAccountingTierInfo> GetAccumulatedAccountingTierInfos() {
            if (!Initialized) {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            List<LantavoAccountingTierInfo> accTierInfos;
            lock (_accumulatedAccountingTierInfoLock) {
                List<LantavoAccountingTierInfo> accumulatedAccountingTierInfo = AccumulatedAccountingTierInfo;
                accTierInfos = new List<LantavoAccountingTierInfo>(accumulatedAccountingTierInfo.Count);
                accTierInfos.AddRange(accumulatedAccountingTierInfo);
            }

            return accTierInfos;
        }
        /// <summary>
        /// Retrieves the accumulated Accounting Tier information for a given month.
        /// </summary>
        /// <param name="month">date for the month to retrieve information for. If <c>null</c> information for all months accumulated is returned.</param>
        /// <returns>The accumulated <see cref="LantavoAccountingTierInfo"/> data for the given <paramref name="month"/>.</returns>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Initialized"/> is set to <c>false</c>.</exception>
        public IEnumerable<LantavoAccountingTierInfo> GetAccountingTierInfo(DateTime? month) {
            if (!Initialized) {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (!month.HasValue) {
                return GetAccumulatedAccountingTierInfos();
            }

            // Passing the same date as start and end selects just that calendar month. The result
            // may be null when the load fails, which this line turns into an empty array.
            IEnumerable<LantavoAccountingTierInfo> accountingTierInfos = DoRetrieveAccountingTierInfo(month.Value, month.Value);
            return accountingTierInfos != null ? LantavoAccountingTierInfo.AccumulateTierInfo(accountingTierInfos) : Array.Empty<LantavoAccountingTierInfo>();
        }
        /// <summary>
        /// Retrieves the accounting tier entries for a given preset name.
        /// </summary>
        /// <param name="getDefaultEntries">
        /// A flag controlling which list should be retrieved.
        /// If the flag is set to <c>true</c> entries within the default list will be returned.
        /// Otherwise entries within the list provided by the <see cref="AccountingTierManager"/> will be returned.
        /// </param>
        /// <returns>The accounting tier entries.</returns>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Initialized"/> is set to <c>false</c>.</exception>
        [OperationContract]
        public IEnumerable<LantavoAccountingTierEntry> GetAccountingTierEntries(bool getDefaultEntries) {
            if (!Initialized) {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (getDefaultEntries) {
                // Only preset entries should be returned.
                const int presetStartIndex = 1;
                const int presetLast       = 8;
                // Only preset ids from 1 to 7 are returned; the upper bound 8 is exclusive.
                return AccountingTierManager.Presets.Where(x => x.Id is < presetLast and >= presetStartIndex).ToList();
            } else {
                return AccountingTierManager.ActiveListEntries.ToArray();
            }
        }
        /// <summary>
        /// Retrieves the months with available data.
        /// </summary>
        /// <returns>The list of <see cref="DateTime"/> values determining the months with available data.</returns>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Initialized"/> is set to <c>false</c>.</exception>
        public IEnumerable<DateTime> GetMonthsWithData() {
            if (!Initialized) {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            return LantavoAccountingTierInfo.MonthsWithData(DoRetrieveAccountingTierInfo(DateTime.MinValue, DateTime.MaxValue));
        }
        /// <summary>
        /// Applies tier changes.
        /// </summary>
        /// <param name="tierChanges">The tier changes to be applied. Must not be <c>null</c>.</param>
        /// <returns><c>True</c> if the changes could be applied successfully, <c>false</c> if not.</returns>
        public bool ApplyTierChanges(LantavoAccountingTiersChanges tierChanges) {
            return AccountingTierManager.ApplyTierChanges(tierChanges);
        }
        /// <summary>
        /// Retrieves the info whether the accounting tier eula has already been accepted.
        /// </summary>
        /// <returns><c>True</c> if the accounting tier eula has already been accepted, <c>false</c> if not.</returns>
        public bool IsAccountingTierEulaApproved() {
            return AccountingTierManager.EulaApproved;
        }
        /// <summary>
        /// Sets the accounting tier eula approved flag to <c>true</c> and returns the approval information.
        /// </summary>
        /// <returns><c>True</c> if the accounting tier eula has already been accepted, <c>false</c> if not.</returns>
        public bool ApproveAccountingTierEula() {
            // The flag is set on the tier manager and then read back, so the return value shows
            // whether the manager kept it.
            AccountingTierManager.EulaApproved = true;
            return IsAccountingTierEulaApproved();
        }
        /// <summary>
        /// Reads the data from a given aka-file and returns the accounting data contained within.
        /// </summary>
        /// <param name="filename">The filename to be read.</param>
        /// <returns>A list of <see cref="LantavoPrintAccountingDataEntry"/> instances containing the data from the aka-file.</returns>
        private IEnumerable<LantavoPrintAccountingDataEntry> ReadAccountingFile(string filename) {
            var retVal = new List<LantavoPrintAccountingDataEntry>();

            try {
                using (var fileReader = new StreamReader(filename)) {
                    // The last argument leaves the CsvHelper reader to close the StreamReader as
                    // well; the outer using still disposes of it.
                    using (var reader = new CsvReader(fileReader, CultureInfo.InvariantCulture, false)) {
                        while (reader.Read()) {
                            var tmpEntry = new LantavoPrintAccountingDataEntry {
                                                                               JobName = reader.GetField(0),
                                                                               PageNumber = reader.GetField<int>(1),
                                                                               TotalPageNumber = reader.GetField<int>(2),
                                                                               SetNumber = reader.GetField<int>(3),
                                                                               TotalSetNumber = reader.GetField<int>(4),
                                                                               UserName = reader.GetField(5),
                                                                               JobNumber = reader.GetField(6),
                                                                               Description = reader.GetField(7),
                                                                               FileName = reader.GetField(8),
                                                                               MediaName = reader.GetField(16),
                                                                               MediaType = reader.GetField<int>(17),
                                                                               SubMediaType = reader.GetField<int>(18),
                                                                               PageSize = reader.GetField(20),
                                                                               GraphicsMode = reader.GetField(31),
                                                                               QualityMode = reader.GetField(32),
                                                                               Sender = reader.GetField(35),
                                                                               PresetName = reader.GetField(36),
                                                                               OriginalSize = new ()
                                                                                              {
                                                                                                  Width = Convert.ToInt64(reader.GetField(9), CultureInfo
                                                                                                                                          .InvariantCulture),
                                                                                                  Height = Convert.ToInt64(reader.GetField(10), CultureInfo
                                                                                                                                           .InvariantCulture)
                                                                                              },
                                                                               OriginalResolution
                                                                                  = new LantavoResolution(Convert.ToDouble(reader.GetField(11), CultureInfo
                                                                                                                                             .InvariantCulture)),
                                                                               PrintSize = new ()
                                                                                           {
                                                                                               Width = Convert.ToInt64(reader.GetField(12), CultureInfo
                                                                                                                                     .InvariantCulture),
                                                                                               Height = Convert.ToInt64(reader.GetField(13), CultureInfo
                                                                                                                                      .InvariantCulture),
                                                                                           },
                                                                               PrintResolution
                                                                                  = new LantavoResolution(Convert.ToDouble(reader.GetField(14), CultureInfo
                                                                                                                                          .InvariantCulture)),
                                                                               Area = Convert.ToDouble(reader.GetField(15), CultureInfo.InvariantCulture),
                                                                               RollSize = Convert.ToDouble(reader.GetField(19), CultureInfo.InvariantCulture),
                                                                               StartedAt = DateTime.Parse(reader.GetField(21), CultureInfo.InvariantCulture),
                                                                               FinishedAt = DateTime.Parse(reader.GetField(22), CultureInfo.InvariantCulture),
                                                                               CoverageCyan = Convert.ToDouble(reader.GetField(23), CultureInfo
                                                                                                                                    .InvariantCulture),
                                                                               CoverageMagenta = Convert
                                                                                                .ToDouble(reader.GetField(24), CultureInfo.InvariantCulture),
                                                                               CoverageYellow = Convert.ToDouble(reader.GetField(25), CultureInfo
                                                                                                                                      .InvariantCulture),
                                                                               CoverageBlack = Convert.ToDouble(reader.GetField(26), CultureInfo
                                                                                                                                      .InvariantCulture),
                                                                               CoverageTotal = Convert.ToDouble(reader.GetField(27), CultureInfo
                                                                                                                                      .InvariantCulture),
                                                                               Rotation = reader.GetField<int>(28) > 0,
                                                                               Folding = reader.GetField<int>(29) > 0,
                                                                           };
                            // Any code other than "P" or "C", including an empty field, counts as
                            // a scan.
                            switch (reader.GetField(30)) {
                                case "P":
                                    tmpEntry.JobType = LantavoJobTypes.Print;
                                    break;

                                case "C":
                                    tmpEntry.JobType = LantavoJobTypes.Copy;
                                    break;

                                default:
                                    tmpEntry.JobType = LantavoJobTypes.Scan;
                                    break;
                            }
                            // Area is stored in square metres. An "E" row holding 107.639 sqft
                            // becomes 10 sqm, while other codes leave both Area and UnitSystem
                            // unchanged.
                            switch (reader.GetField(33)) {
                                case "E":
                                    tmpEntry.Area /= 10.7639; // Convert sqft to sqm
                                    tmpEntry.UnitSystem = LantavoUnitSystem.British;
                                    break;

                                case "M":
                                    tmpEntry.UnitSystem = LantavoUnitSystem.Metric;
                                    break;
                            }
                            // An unknown colour code leaves IsColor at its default, and that
                            // default decides which tiers the row can match.
                            switch (reader.GetField(34)) {
                                case "COLOR":
                                    tmpEntry.IsColor = true;
                                    break;

                                case "MONO":
                                    tmpEntry.IsColor = false;
                                    tmpEntry.MonochromeColorant = LantavoColorantColor.Black;
                                    break;

                                case "CYAN":
                                    tmpEntry.IsColor = false;
                                    tmpEntry.MonochromeColorant = LantavoColorantColor.Cyan;
                                    break;

                                case "MAGENTA":
                                    tmpEntry.MonochromeColorant = LantavoColorantColor.Magenta;
                                    tmpEntry.IsColor = false;
                                    break;

                                case "YELLOW":
                                    tmpEntry.IsColor = false;
                                    tmpEntry.MonochromeColorant = LantavoColorantColor.Yellow;
                                    break;
                            }
                            retVal.Add(tmpEntry);
                        }
                    }
                }
                
            } catch (Exception e) {
                // Any bad field, such as a non-numeric value or a short row, discards the whole
                // file and returns null instead of the rows already read.
                LantavoTracer.TraceException(e, "An exception occurred during {0}.", nameof(ReadAccountingFile));
                return null;
            }
            return retVal;
        }
        /// <summary>
        /// Updates the accounting tier info data based on a given data set.
        /// The given data must usually only contain data for one month.
        /// The date within the given <see cref="LantavoPrintAccountingDataEntry"/> instances must be unique.
        /// </summary>
        /// <param name="data">The data to be used for updating the tier info.</param>
        protected virtual void UpdateAccountingTierInfo(IEnumerable<LantavoPrintAccountingDataEntry> data) {
            IEnumerable<LantavoAccountingTierInfo> tieredAccountingData = CreateTieredAccountingData(data);

            // Update AccumulatedAccountToolTierInfo
            IEnumerable<LantavoAccountingTierInfo> accumulatedAccountingTierInfos = GetAccumulatedAccountingTierInfos();

            foreach (LantavoAccountingTierInfo tierInfo in tieredAccountingData) {
                // The merge is made on the copied list, but the copy holds the same object
                // references as AccumulatedAccountingTierInfo, so shared entries are updated in
                // place without taking the accumulation lock.
                accumulatedAccountingTierInfos.FirstOrDefault(x => x.TierEntry.Id == tierInfo.TierEntry.Id)?.MergeWith(tierInfo);
            }

            // The cache holds one bucket per tier and month, so the data is merged month by month.
            foreach (var monthData in data.GroupBy(x => new DateTime(x.FinishedAt.Year, x.FinishedAt.Month, 1))) {
                DateTime actualStartDate = monthData.Key;
                DateTime actualEndDate = new DateTime(actualStartDate.Year,
                                                      actualStartDate.Month,
                                                      DateTime.DaysInMonth(actualStartDate.Year, actualStartDate.Month), 23, 59, 59);
                foreach (LantavoAccountingTierInfo tierInfo in CreateTieredAccountingData(monthData.ToList())) {
                    lock (_accountingTierInfoCacheLock) {
                        var cached = _accountingTierInfoCache.SingleOrDefault(x => x.TierEntry.Id == tierInfo.TierEntry.Id
                                                                                && x.StartDate >= actualStartDate
                                                                                && x.EndDate <= actualEndDate);
                        if (cached == null && _accountingTierInfoCacheInitialized) {
                            // A month without a bucket gets one, as the initial load would create.
                            cached = new LantavoAccountingTierInfo(tierInfo.TierEntry, 0, actualStartDate, actualStartDate);
                            _accountingTierInfoCache.Add(cached);
                        }
                        cached?.MergeWith(tierInfo);
                    }
                }
            }

            // Clients are told about the change only after both the accumulated list and the cache
            // have been merged.
            SessionManager.AddChangeInfoToAllClients(LantavoChanges.AccountingTierInfo);
        }
        /// <summary>
        /// Creates a list of <see cref="LantavoAccountingTierInfo"/> entries from a given accounting data entry and returns the list.
        /// </summary>
        /// <param name="accountingData">The accounting data to create the Tier Info entries from.</param>
        /// <returns>A list of <see cref="LantavoAccountingTierInfo"/> entries.</returns>
        protected IEnumerable<LantavoAccountingTierInfo> CreateTieredAccountingData(IEnumerable<LantavoPrintAccountingDataEntry> accountingData) {
            var retVal = new List<LantavoAccountingTierInfo>();

            if (accountingData.Any()) {
                var startDate = accountingData.Min(x => x.FinishedAt);
                var endDate   = accountingData.Max(x => x.FinishedAt);

                foreach (var tier in AccountingTierManager.ActiveListEntries) {
                    double coveredArea = 0;

                    foreach (var value in accountingData.Where(x => AccountingDataFitsToTier(x, tier))) {
                        coveredArea += value.Area;
                    }

                    retVal.Add(new LantavoAccountingTierInfo(tier, coveredArea, startDate, endDate));
                }
            }
            return retVal;
        }
        /// <summary>
        /// Checks whether the given tier info data fits into the given Accounting Tier.
        /// </summary>
        /// <param name="value">The value to be checked.</param>
        /// <param name="tier">The tier to be used for the comparison.</param>
        /// <returns><c>True</c> if the given value fits into the tier, <c>false</c> if not.</returns>
        private static bool AccountingDataFitsToTier(LantavoPrintAccountingDataEntry value, LantavoAccountingTierEntry tier) {
            // ReadAccountingFile always assigns Print, Copy or Scan, so for file data only the
            // colour and coverage tests decide the result.
            bool retVal = value.JobType != LantavoJobTypes.None;
            retVal &= value.IsColor == tier.IsColor;
            // With a minimum of 0 the lower bound is inclusive, so jobs with no coverage still
            // land in the lowest tier. Any other minimum is exclusive, so adjacent ranges such as
            // 0–10 and 10–30 give a coverage of exactly 10 to the first tier only.
            retVal &= (tier.MinimumCoverage == 0) ? (value.CoverageTotal >= tier.MinimumCoverage) : (value.CoverageTotal > tier.MinimumCoverage);
            retVal &= value.CoverageTotal <= tier.MaximumCoverage;
            // A colour job ignores MonochromeColorant, which is why a colour tier never needs one
            // set.
            if (!value.IsColor) {
                // Check monochrome colorant only if value isn't color
                retVal &= value.MonochromeColorant == tier.MonochromeColorant;
            }
            return retVal;
        }
        /// <summary>
        /// Filter files containing 5 letters before the dot and after the underscore.
        /// </summary>
        /// <param name="files">The file list to be filtered.</param>
        /// <param name="startDate">The minimum start date to look for files.</param>
        /// <returns>The filtered list with files.</returns>
        private List<string> FilterFilesByDate(IEnumerable<string> files, DateTime startDate) {
            // Filter list with file names containing 5 letters before the dot and after the underscore.
            var retVal = new List<string>();
            // MinValue means no lower limit, so file names are not parsed at all.
            if (startDate == DateTime.MinValue) {
                // If the minimum date was set to minimum due to regular monthly update there is no need to check filenames.
                // Simply add all entries as old logs above may deleted
                retVal.AddRange(files);
                return retVal;
            }

            // Truncate the actual DateTime to get real min and max period when comparing with old logs.
            var actualStartDate = new DateTime(startDate.Year, startDate.Month, 1);
            foreach (var fileName in files) {
                var add      = true;
                var fileBase = Path.GetFileNameWithoutExtension(fileName);
                // Names of five characters or fewer, or whose last five characters do not match a
                // month name followed by a two-digit year, are always kept. A name ending "Mar24"
                // is dated 2024-03-01.
                if (fileBase.Length > 5) {
                    var yearString  = fileBase.Substring(fileBase.Length - 2);
                    var monthString = fileBase.Substring(fileBase.Length - 5, 3);
                    var monthNumber = MonthNames.FirstOrDefault(x => x.Value == monthString);
                    if (!monthNumber.Equals(default(KeyValuePair<int, string>))) {
                        var compareDate = new DateTime(2000 + Convert.ToInt32(yearString, CultureInfo.InvariantCulture), monthNumber.Key, 1);
                        add = compareDate >= actualStartDate;
                    }
                }

                if (add) {
                    retVal.Add(fileName);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Filter files containing 5 letters before the dot and after the underscore.
        /// </summary>
        /// <param name="files">The file list to be filtered.</param>
        /// <param name="startDate">The minimum start date to look for files.</param>
        /// <param name="endDate">The maximum end date to look for files.</param>
        /// <returns>The filtered list with files.</returns>
        private List<string> FilterFilesByDate(IEnumerable<string> files, DateTime startDate, DateTime endDate) {
            // Filter list with file names containing 5 letters before the dot and after the underscore.
            var retVal = new List<string>();
            // File names are only skipped when both bounds are given. If only one bound is open,
            // that side is still built from MinValue or MaxValue.
            if (startDate == DateTime.MinValue && endDate == DateTime.MaxValue) {
                // If the minimum date was set to minimum due to regular monthly update there is no need to check filenames.
                // Simply add all entries as old logs above may deleted
                retVal.AddRange(files);
                return retVal;
            }

            // Truncate the actual DateTime to get real min and max period when comparing with old logs.
            var actualStartDate = new DateTime(startDate.Year, startDate.Month, 1);
            // The end bound is midnight on the last day of the month, which is enough because file
            // dates are always the first of a month.
            var actualEndDate   = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
            foreach (var fileName in files) {
                var add      = true;
                var fileBase = Path.GetFileNameWithoutExtension(fileName);
                if (fileBase.Length > 5) {
                    var yearString  = fileBase.Substring(fileBase.Length - 2);
                    var monthString = fileBase.Substring(fileBase.Length - 5, 3);
                    var monthNumber = MonthNames.FirstOrDefault(x => x.Value == monthString);
                    if (!monthNumber.Equals(default(KeyValuePair<int, string>))) {
                        var compareDate = new DateTime(2000 + Convert.ToInt32(yearString, CultureInfo.InvariantCulture), monthNumber.Key, 1);
                        add = compareDate >= actualStartDate && compareDate <= actualEndDate;
                    }
                }

                if (add) {
                    retVal.Add(fileName);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Updates the current <see cref="LantavoAccountingTierInfo"/> data for all months gathered.
        /// </summary>
        protected void UpdateAccumulatedTierInfo() {
            lock (_accumulatedAccountingTierInfoLock) {
                // The data is read under the accumulation lock, so readers never see the list
                // while it is only half rebuilt.
                var currentAccountingTierInfo = DoRetrieveAccountingTierInfo(DateTime.MinValue, DateTime.MaxValue);
                if (currentAccountingTierInfo != null) {
                    // Renew complete AccumulatedAccountToolTierInfo
                    LantavoNewTools.ClearAndAdd(AccumulatedAccountingTierInfo, LantavoAccountingTierInfo.AccumulateTierInfo(currentAccountingTierInfo));

                    // Add infos for all tiers, even those without values
                    foreach (LantavoAccountingTierEntry entry in AccountingTierManager.ActiveListEntries.Where(x => !AccumulatedAccountingTierInfo.Any(y => y.TierEntry.Id == x.Id))) {
                        // Tiers with no data get a zero entry dated now, so the accumulated list
                        // always contains one entry per active tier.
                        AccumulatedAccountingTierInfo.Add(new LantavoAccountingTierInfo(entry, 0, DateTime.Now, DateTime.Now));
                    }
                } else {
                    LantavoTracer.TraceWarning("Updating AccumulatedAccountingTierInfo failed, because accounting tier info data is missing.");
                }
            }
        }
        /// <summary>
        /// Retrieves all log files from a given directory. Usually this is the 'Work' directory located within a
        /// Lantavo User Accounting location.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>All <c>log</c> files from the respective directory.</returns>
        protected IEnumerable<Tuple<string, string>> RetrieveRawLogFiles(DateTime startDate, DateTime endDate) {
            var        retVal = new List<Tuple<string, string>>();
            List<string> files;
            if (!string.IsNullOrEmpty(WorkingDirectory)) {
                string[] tmpFiles = Directory.GetFiles(WorkingDirectory);
                files = new List<string>(tmpFiles.Length);
                files.AddRange(tmpFiles);
                // Only work-directory files are filtered by date; every StatInfo file is listed
                // regardless of the range.
                files = FilterFilesByDate(files, startDate, endDate);
                files.ForEach(x => retVal.Add(new Tuple<string, string>(x, Path.GetFileName(x))));
            }

            if (!string.IsNullOrEmpty(StatInfoDirectory)) {
                string[] tmpFiles = Directory.GetFiles(StatInfoDirectory);
                files = new List<string>(tmpFiles.Length);
                files.AddRange(tmpFiles);
                files.ForEach(x => retVal.Add(new Tuple<string, string>(x,
                                                                        Path.Combine(STAT_INFO_NAME,
                                                                                     Path.GetFileName(x)))));
            }
            return retVal;
        }
        /// <summary>
        /// Actually retrieves Accounting Tier information for all tiers.
        /// </summary>
        /// <param name="startDate">Start date from which the data should be retrieved.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>
        /// The retrieved <see cref="LantavoAccountingTierInfo"/> data (new instances if not from cache) for the given <paramref name="startDate"/>. This may be <c>null</c>.
        /// </returns>
        protected IEnumerable<LantavoAccountingTierInfo> DoRetrieveAccountingTierInfo(DateTime startDate, DateTime endDate) {
            var retVal = new List<LantavoAccountingTierInfo>();

            if (AccountingTierManager.ActiveListEntries.Any()) {
                // The first load reads every month on disk. Every later call only filters the
                // months that first load read in.
                if (_accountingTierInfoCacheInitialized) {
                    // if cache is already initialized, use it and don't read from disk.
                    retVal = RetrieveDataFromCache(startDate, endDate);
                } else {
                    // Double-checked initialization: the flag is tested again under the lock so
                    // that only one thread reads the log files, and threads that waited take the
                    // cache that thread filled.
                    lock (_accountingTierInfoCacheLock) {
                        if (!_accountingTierInfoCacheInitialized) {
                            // Gather all the Data
                            // We need a SortedDict as we need a value to key the matching entry from the cache from.
                            var accountingTierInfoByDateAndTier = new SortedDictionary<LantavoAccountingTierInfo, LantavoAccountingTierInfo>();
                            // Only files with a ".log" extension whose names start with "color",
                            // "mono" or "cyan" are read, compared without regard to case. Item2 is
                            // the name relative to the source directory, so StatInfo files carry
                            // the "StatInfo\" prefix and fail the StartsWith tests.
                            var files = RetrieveRawLogFiles(DateTime.MinValue, DateTime.MaxValue)
                                       .Where(x => Path.GetExtension(x.Item2).ToLowerInvariant() == ".log" && (x.Item2.ToLowerInvariant().StartsWith("color", StringComparison.OrdinalIgnoreCase)
                                                                              || x.Item2.ToLowerInvariant().StartsWith("mono", StringComparison.OrdinalIgnoreCase)
                                                                              || x.Item2.ToLowerInvariant().StartsWith("cyan", StringComparison.OrdinalIgnoreCase)));
                            foreach (var fileName in files) {
                                // A file that cannot be read returns null, and the whole load then
                                // returns null without setting the cache flag, so the next call
                                // tries to read the disk again.
                                var printData = ReadAccountingFile(fileName.Item1);
                                if (printData != null) {
                                    try {
                                        foreach (var item in printData) {
                                            // Only the first active tier that matches is credited,
                                            // so if tiers overlap in colour mode and coverage
                                            // range, the order of ActiveListEntries decides where
                                            // a job's area lands. CreateTieredAccountingData
                                            // instead credits every matching tier.
                                            var tier = AccountingTierManager.ActiveListEntries.FirstOrDefault(x => AccountingDataFitsToTier(item, x));
                                            if (tier != null) {
                                                var firstOfMonth = new DateTime(item.FinishedAt.Year, item.FinishedAt.Month, 1);
                                                var sKey = new LantavoAccountingTierInfo(tier, 0, firstOfMonth, firstOfMonth);
                                                // The key compares by tier and first of month, so
                                                // the lookup finds the bucket whose area later
                                                // merges are added to. On a miss, every active tier
                                                // gets a zero bucket for that month, so each month
                                                // reports all tiers even when only one of them had
                                                // jobs.
                                                if (!accountingTierInfoByDateAndTier.TryGetValue(sKey, out var existingRecord)) {
                                                    // Create entries for first of month with 0 data for all tiers, as fallback so that all tiers are always reported.
                                                    foreach (var t in AccountingTierManager.ActiveListEntries) {
                                                        // Add throws if the key already exists. The loop is
                                                        // only reached when the sought tier has no bucket
                                                        // for this month, and buckets are only ever created
                                                        // here one full month at a time, so the other tiers
                                                        // for the month cannot exist yet either.
                                                        accountingTierInfoByDateAndTier.Add(new LantavoAccountingTierInfo(t, 0, firstOfMonth, firstOfMonth),
                                                                                            new LantavoAccountingTierInfo(t, 0, firstOfMonth, firstOfMonth));
                                                    }
                                                }

                                                // After a miss existingRecord is still null, so the
                                                // lookup runs again and finds the bucket just
                                                // created. The first job of each new month is
                                                // therefore counted rather than lost.
                                                if (existingRecord == null) {
                                                    if (!accountingTierInfoByDateAndTier.TryGetValue(sKey, out existingRecord)) {
                                                        LantavoTracer.TraceWarning("A key within the accountingTierInfoByDateAndTier dict is missing. This should be possible.");
                                                    } else {
                                                        existingRecord.MergeWith(item.Area, item.StartedAt, item.FinishedAt);
                                                    }
                                                } else {
                                                    existingRecord.MergeWith(item.Area, item.StartedAt, item.FinishedAt);
                                                }
                                            } else {
                                                LantavoTracer.TraceWarning($"No matching accounting tier entry found for: FileName {item.FileName}; FinishedTime {item.FinishedAt}");
                                            }
                                        }
                                    } catch (Exception e) {
                                        LantavoTracer.TraceException(e);
                                        // Any failure while sorting items also leaves the cache
                                        // uninitialized and makes the caller see null instead of
                                        // partial data.
                                        return null;
                                    }
                                } else {return null;}
                            }

                            // Transfer to 'old fashioned sorted array'.
                            var tierInfos = accountingTierInfoByDateAndTier.Values;
                            var tmpTierInfos = new LantavoAccountingTierInfo[tierInfos.Count];
                            int i = 0;
                            foreach (LantavoAccountingTierInfo tierInfo in tierInfos) {
                                tmpTierInfos[i] = tierInfo;
                                i++;
                            }
                            IEnumerable<LantavoAccountingTierInfo> sortedTierInfos = tmpTierInfos;
                            retVal.AddRange(sortedTierInfos);

                            // Initialize cache
                            foreach (var tierInfo in retVal) {
                                // BlockingCollection.TryAdd only fails when the collection is
                                // bounded or completed for adding; the collection here is created
                                // without a bound.
                                if (!_accountingTierInfoCache.TryAdd(tierInfo)) {
                                    LantavoTracer.TraceWarning("Accounting tier info dublicate: Name is '{displayName}'", tierInfo.TierEntry.DisplayName);
                                }
                            }

                            // The flag is set last, after the cache holds every entry, so a thread
                            // that skips the lock never sees a half-filled cache.
                            _accountingTierInfoCacheInitialized = true;
                            retVal = RetrieveDataFromCache(startDate, endDate);
                        } else {
                            // Use cache once another thread was faster (meaning the cache is available now) if cache is already initialized
                            retVal = RetrieveDataFromCache(startDate, endDate);
                        }
                    }
                }
            }

            return retVal;
            /// <summary>
            /// Retrieves data from cache.
            /// </summary>
            /// <returns>All data within the desired time frame.</returns>
            List<LantavoAccountingTierInfo> RetrieveDataFromCache(DateTime startDate1, DateTime endDate1) {
                // The full MinValue to MaxValue range returns the whole cache unfiltered. Building
                // month bounds from MaxValue would otherwise produce the last second of December
                // 9999.
                if (startDate1 == DateTime.MinValue && endDate1 == DateTime.MaxValue) {
                    var tmpRetVal = new List<LantavoAccountingTierInfo>(_accountingTierInfoCache.Count);
                    tmpRetVal.AddRange(_accountingTierInfoCache);
                    return tmpRetVal;
                } else {
                    var actualStartDate = new DateTime(startDate1.Year, startDate1.Month, 1);
                    // The end is widened to 23:59:59 on the last day of the month, so a request
                    // for month 2024-03-10 covers 2024-03-01 00:00:00 through 2024-03-31 23:59:59.
                    var actualEndDate   = new DateTime(endDate1.Year, endDate1.Month, DateTime.DaysInMonth(endDate1.Year, endDate1.Month), 23, 59, 59);
                    return _accountingTierInfoCache.Where(x => x.StartDate >= actualStartDate && x.EndDate <= actualEndDate)
                                                   .ToList();
                }
            }
        }
        /// <summary>
        /// Handles the EntriesChanged event of the AccountingToolTierProvider control.
        /// </summary>
        private void AccountingTierProvider_EntriesChanged(object sender, EventArgs e) {
            try {
                lock (_accountingTierInfoCacheLock) {
                    // The collection is replaced rather than emptied, so readers holding the old
                    // instance keep a consistent snapshot. The next DoRetrieveAccountingTierInfo
                    // call then reloads from disk using the new tier list.
                    _accountingTierInfoCacheInitialized = false;
                    _accountingTierInfoCache = new BlockingCollection<LantavoAccountingTierInfo>();
                }
                // This call runs outside the cache lock, because DoRetrieveAccountingTierInfo
                // takes that lock again itself during the reload.
                UpdateAccumulatedTierInfo();
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.AccountingTierInfo);
            } catch (Exception exc) {
                LantavoTracer.TraceException(exc, nameof(AccountingTierProvider_EntriesChanged));
            }
        }
            #endregion methods

            #region IDisposable Members

            private bool _disposed = false;

        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    // Disposing only the cache collection; the TiersChanged handler stays
                    // subscribed.
                    _accountingTierInfoCache?.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
