using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Server-side contract for the accounting log: raw log archives, file names, scan accounting
    /// and tier statistics. Callers should check Initialized before relying on the other members.
    /// </summary>
    public interface ILantavoAccountingLogManager
    {
        /// <summary>
        /// False until Initialize has run.
        /// </summary>
        bool Initialized { get; }
        /// <summary>
        /// Maps each client type to the name written as sender into accounting records.
        /// </summary>
        Dictionary<LantavoClientTypes, string> SenderNames { get; }
        /// <summary>
        /// Folder in which the accounting files are kept.
        /// </summary>
        string WorkingDirectory { get; }

        /// <summary>
        /// Must run before any archive, file name or tier query is used.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Retrieve current logfile and twelve zipped logfiles.
        /// </summary>
        /// <param name="startDate">Start retrieving log files from this date backwards.</param>
        /// <returns>All logfiles concatenated and zipped together.</returns>
        string RetrieveRawLogFileArchive(DateTime startDate);

        /// <summary>
        /// Creates the filename for exported zip archive.
        /// </summary>
        string AccountingArchiveName(DateTime creationDate);

        /// <summary>
        /// Returns the accounting file name.
        /// </summary>
        /// <param name="creationDate">The date. For production logs in normal cases i.e. <see cref="DateTime.Now"/>.</param>
        /// <returns>The file name without extension.</returns>
        string AccountingFileNameWithoutExtension(DateTime creationDate);

        /// <summary>
        /// Do accounting.
        /// </summary>
        /// <param name="jobItem">The job item (joblog).</param>
        void DoScanAccounting(LantavoJobItem jobItem);

        /// <summary>
        /// Retrieves the accounting file from persistent storage layer and parses relevant information like SquareMeter_Last_30_Days.
        /// </summary>
        IEnumerable<LantavoAccountingTierInfo> RetrieveAccountingTierInfo(DateTime startTime);

        /// <summary>
        /// Gets the accumulated values of all account tiers.
        /// </summary>
        IEnumerable<LantavoAccountingTierInfo> GetAccumulatedAccountingTierInfos();

        /// <summary>
        /// Gets the accounting tier information.
        /// </summary>
        IEnumerable<LantavoAccountingTierInfo> GetAccountingTierInfo(DateTime? month);

        /// <summary>
        /// Get accounting tier definition prefilled with default values.
        /// </summary>
        /// <param name="getDefaultEntries">if set to <c>true</c> and no tier entries could be loaded, default values are loaded.</param>
        /// <returns>Accounting tier definition. Default grows from 0, with no gaps and no variants.</returns>
        [OperationContract]
        IEnumerable<LantavoAccountingTierEntry> GetAccountingTierEntries(bool getDefaultEntries);

        /// <summary>
        /// Gets the months with job accounting data.
        /// </summary>
        IEnumerable<DateTime> GetMonthsWithData();

        /// <summary>
        /// Applies the tier changes, actually takes eula into account.
        /// </summary>
        /// <param name="tierChanges">The accounting tiers.</param>
        bool ApplyTierChanges(LantavoAccountingTiersChanges tierChanges);

        /// <summary>
        /// Determines whether [is accounting tier eula approved].
        /// </summary>
        bool IsAccountingTierEulaApproved();

        /// <summary>
        /// Approves the accounting tier eula.
        /// </summary>
        bool ApproveAccountingTierEula();
    }
}
