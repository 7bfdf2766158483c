namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// A system of units (metric or imperial) the program shows its lengths and areas in.
    /// </summary>
    public class LantavoUnitsInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoUnitsInfo"/> class.
        /// </summary>
        /// <param name="isImperial">Whether this is the imperial system.</param>
        /// <param name="area">The unit areas are shown in.</param>
        public LantavoUnitsInfo(bool isImperial, LantavoUnit area)
        {
            IsImperial = isImperial;
            Area = area;
        }

        /// <summary>
        /// Gets whether this is the imperial system (inch, square foot).
        /// </summary>
        public bool IsImperial { get; }

        /// <summary>
        /// Gets the unit areas are shown in; the program keeps areas in square millimetres.
        /// </summary>
        public LantavoUnit Area { get; }
    }
}
