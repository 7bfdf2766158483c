/*
 * One paper feeder entry in DeviceStatusAndCounter.PaperFeeders: media codes, warning and error
 * counts and a balance.
 */
namespace De.Lantavo.Server.Logic
{
    public class FeederInfo
    {
        public string CodePaperWidth { get; set; }

        public string MediaType { get; set; }

        public string MediaId { get; set; }

        public int Warnings { get; set; }

        public int Errors { get; set; }

        public double Balance { get; set; }
    }
}
