/*
 * One TierCounter entry with Min, Max and Area values, a colour flag and a display name.
 */
namespace De.Lantavo.Server.Logic
{
    public class TierInfo
    {
        public double Min { get; set; }

        public double Max { get; set; }

        public double Area { get; set; }

        public bool IsColor { get; set; }

        public string DisplayName { get; set; }
    }
}
