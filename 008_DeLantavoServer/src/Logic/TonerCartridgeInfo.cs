/*
 * One TonerCartridges entry: an integer Color code and a Level.
 */
namespace De.Lantavo.Server.Logic
{
    public class TonerCartridgeInfo
    {
        public int Color { get; set; }

        public double Level { get; set; }
    }
}
