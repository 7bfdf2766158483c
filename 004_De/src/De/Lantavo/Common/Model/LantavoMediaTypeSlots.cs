namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The media type slots of the host printer (read from MediaTypeSlots.XML of the static printer folder):
    /// which media type each slot of the printer holds.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeSlots
    {
        /// <summary>
        /// Creates the object without slots.
        /// </summary>
        public LantavoMediaTypeSlots()
        {
            Slots = new List<LantavoMediaTypeSlot>();
        }

        /// <summary>
        /// The slots.
        /// </summary>
        [DataMember]
        public List<LantavoMediaTypeSlot> Slots { get; set; }

        /// <summary>
        /// Gives a valid instance without slots.
        /// </summary>
        public static LantavoMediaTypeSlots EmptyValidInstance()
        {
            return new LantavoMediaTypeSlots();
        }

        /// <summary>
        /// Tells whether the slots can be used: a list is there and no slot index stands twice.
        /// </summary>
        public bool IsValid()
        {
            return Slots != null && Slots.Select(x => x.Index).Distinct().Count() == Slots.Count;
        }
    }
}
