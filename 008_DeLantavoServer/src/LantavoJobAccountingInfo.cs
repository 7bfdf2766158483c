using De.Lantavo.Common.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public class LantavoJobAccountingInfo
    {
        /// <summary>
        /// Gets or sets the current matching user.
        /// </summary>
        public LantavoUser User { get; set; }

        /// <summary>
        /// Gets or sets the current available accounting fields (key=field code, value=field value as input by user, or null if parse failure reason is available).
        /// </summary>
        public Dictionary<int, string> AccountingFields { get; private set; }

        /// <summary>
        /// AccountingFields is never null. It starts empty and is filled through the getter, since
        /// its setter is private.
        /// </summary>
        public LantavoJobAccountingInfo()
        {
            AccountingFields = new Dictionary<int, string>();
        }
    }
}
