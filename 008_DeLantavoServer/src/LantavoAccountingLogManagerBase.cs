using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Base of the accounting log managers: the folder of the accounting logs, the month names their
    /// file names carry and the unit system the entries are logged in.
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
    }
}
