/*
 * The roll recorded in DeviceStatusAndCounter.RollReplaced: its media codes and a balance.
 */
namespace De.Lantavo.Server.Logic
{
    public class RollInfo
    {
        public string CodePaperWidth { get; set; }

        public string MediaType { get; set; }

        public string MediaId { get; set; }

        public double Balance { get; set; }
    }
}
