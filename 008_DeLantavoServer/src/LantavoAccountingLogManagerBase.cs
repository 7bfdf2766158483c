using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Server.Logic.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Base of the accounting log managers: the folder of the accounting logs, the month names their
    /// file names carry, the unit system the entries are logged in, and the scan accounting log.
    /// </summary>
    public abstract class LantavoAccountingLogManagerBase
    {
        /// <summary>
        /// Square feet in one square metre.
        /// </summary>
        private const double SQUARE_FEET_PER_SQUARE_METER = 10.7639;

        /// <summary>
        /// The short English month names by month number (1 to 12), as the log file names carry
        /// them ("Mar24" for March 2024).
        /// </summary>
        protected static readonly Dictionary<int, string> MonthNames = new Dictionary<int, string>
        {
            { 1, "Jan" }, { 2, "Feb" }, { 3, "Mar" }, { 4, "Apr" }, { 5, "May" }, { 6, "Jun" },
            { 7, "Jul" }, { 8, "Aug" }, { 9, "Sep" }, { 10, "Oct" }, { 11, "Nov" }, { 12, "Dec" },
        };

        /// <summary>
        /// Guards the appends to the scan accounting log.
        /// </summary>
        private readonly object _scanLogLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAccountingLogManagerBase"/> class.
        /// </summary>
        /// <param name="userAccountingProvider">The user accounting, which knows the users the jobs belong to.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="userAccountingProvider"/> is <c>null</c>.</exception>
        protected LantavoAccountingLogManagerBase(ILantavoUserAccountingProvider userAccountingProvider)
        {
            UserAccountingProvider = userAccountingProvider ?? throw new ArgumentNullException(nameof(userAccountingProvider));
        }

        /// <summary>
        /// Gets the folder in which the accounting files are kept; null until it is set.
        /// </summary>
        public string WorkingDirectory { get; protected set; }

        /// <summary>
        /// Gets or sets the unit system new entries are logged in.
        /// </summary>
        protected LantavoUnitSystem CurrentUnitSystem { get; set; }

        /// <summary>
        /// Gets the user accounting.
        /// </summary>
        protected ILantavoUserAccountingProvider UserAccountingProvider { get; }

        /// <summary>
        /// States an area in the unit system of the log.
        /// </summary>
        /// <param name="area">The area in square metres.</param>
        /// <param name="unitSystem">The unit system.</param>
        /// <returns>The area in square feet for <see cref="LantavoUnitSystem.English"/>, otherwise in square metres.</returns>
        protected static double AreaToUnitSystem(double area, LantavoUnitSystem unitSystem)
        {
            return unitSystem == LantavoUnitSystem.English ? area * SQUARE_FEET_PER_SQUARE_METER : area;
        }

        /// <summary>
        /// Gives the group of a mailbox.
        /// </summary>
        /// <param name="mailboxId">The id of the mailbox.</param>
        /// <returns>The group of the mailbox; <see cref="LantavoMailboxGroup.None"/> for an unknown one.</returns>
        protected abstract LantavoMailboxGroup GetMailboxGroup(int mailboxId);

        /// <summary>
        /// Fills what every accounting entry of a job holds: the user (the name the user accounting knows for the
        /// job's user, else the job's owner), the job number and description (the job's first and second accounting
        /// values), when the job was submitted, its type and the unit system of the log.
        /// </summary>
        /// <param name="data">The entry to fill.</param>
        /// <param name="jobItem">The job the entry accounts for.</param>
        protected void FillBaseAccountingDataEntry(LantavoBaseAccountingDataEntry data, LantavoJobItem jobItem)
        {
            string userSid = jobItem.AccountingSetting?.UserSid;
            LantavoUser user = string.IsNullOrEmpty(userSid) ? null : UserAccountingProvider.GetUserBySid(userSid);
            data.UserName = user != null ? user.DisplayName : jobItem.JobOwner;
            List<LantavoJobAccountingValue> accountingValues = jobItem.AccountingSetting?.AccountingValues ?? new List<LantavoJobAccountingValue>();
            data.JobNumber = accountingValues.Count > 0 ? accountingValues[0].Value : string.Empty;
            data.Description = accountingValues.Count > 1 ? accountingValues[1].Value : string.Empty;
            data.StartedAt = jobItem.LastSubmittedAt;
            data.JobType = jobItem.JobType;
            data.UnitSystem = CurrentUnitSystem;
        }

        /// <summary>
        /// Writes a line for each scanned file of a scan job (each file with a scan finish time) to the month's scan
        /// accounting log, <c>ScanLog-&lt;month&gt;&lt;yy&gt;.Log</c> in <see cref="WorkingDirectory"/>.
        /// </summary>
        /// <param name="jobItem">The scan job.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="jobItem"/> is <c>null</c>.</exception>
        protected void DoScanAccounting(LantavoJobItem jobItem)
        {
            if (jobItem == null)
                throw new ArgumentNullException(nameof(jobItem));

            if (string.IsNullOrEmpty(WorkingDirectory))
            {
                LantavoTracer.TraceWarning("No accounting log folder; scan job {0} is not accounted.", jobItem.Id);
                return;
            }

            List<string> lines = new List<string>();
            foreach (LantavoJobFile jobFile in jobItem.JobFiles.Where(x => x.ScanFinishedAt != null))
            {
                LantavoScanAccountingDataEntry data = new LantavoScanAccountingDataEntry();
                FillBaseAccountingDataEntry(data, jobItem);
                LantavoScanSetting scanSetting = jobFile.ScanSetting ?? new LantavoScanSetting();
                data.JobName = jobItem.Id.ToString(CultureInfo.InvariantCulture);
                data.FileName = !string.IsNullOrEmpty(scanSetting.FileName) ? scanSetting.FileName : jobFile.DisplayName;
                data.ScanSize = scanSetting.ScanSize ?? new LantavoMillimeterSize();
                data.Resolution = scanSetting.OutputResolution;
                data.Area = data.ScanSize.Area / 1e6;
                data.FinishedAt = jobFile.ScanFinishedAt.Value;
                data.IsColor = scanSetting.ColorMode == LantavoColorMode.FullColor;
                data.MonochromeColorant = data.IsColor ? LantavoColorantColor.None : LantavoColorantColor.Black;
                data.Destination = GetMailboxGroup(scanSetting.FileMailboxId);
                lines.Add(ScanAccountingLine(data));
            }

            if (lines.Count > 0)
            {
                DateTime now = DateTime.Now;
                string fileName = Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "ScanLog-{0}{1}.Log", MonthNames[now.Month], now.Year % 100));
                lock (_scanLogLock)
                {
                    File.AppendAllLines(fileName, lines);
                }
            }
        }

        /// <summary>
        /// The line of a scan accounting entry, every field quoted as in the print accounting log.
        /// </summary>
        private static string ScanAccountingLine(LantavoScanAccountingDataEntry data)
        {
            string[] fields =
            {
                data.JobName,
                data.UserName,
                data.JobNumber,
                data.Description,
                Path.GetFileName(data.FileName),
                data.ScanSize.Width.ToString("F2", CultureInfo.InvariantCulture),
                data.ScanSize.Height.ToString("F2", CultureInfo.InvariantCulture),
                data.Resolution.ToString(CultureInfo.InvariantCulture),
                AreaToUnitSystem(data.Area, data.UnitSystem).ToString("F7", CultureInfo.InvariantCulture),
                data.StartedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                data.FinishedAt.ToString("MM/dd/yy HH:mm:ss", CultureInfo.InvariantCulture),
                "S",
                data.UnitSystem == LantavoUnitSystem.English ? "E" : "M",
                data.IsColor ? "COLOR" : "MONO",
                data.Destination.ToString(),
            };
            return string.Join(",", fields.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x)));
        }
    }
}
