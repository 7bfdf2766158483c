/*
 * Pairs a Value with its Maximun for one PmCounters entry.
 */
namespace De.Lantavo.Server.Logic
{
    public class PmCounterInfo
    {
        public long Value { get; set; }

        public long Maximun { get; set; }
    }
}
