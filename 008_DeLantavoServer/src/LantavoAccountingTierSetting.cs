/*
 * Carries one settings flag, EulaApproved, which starts out false.
 */
using System.Xml.Serialization;

namespace De.Lantavo.Server
{
    public class LantavoAccountingTierSetting
    {
        public bool EulaApproved { get; set; } = false;
    }
}
