/*
 * Keeps the last-seen printer, cartridge, feeder and notification-sending state as a data contract
 * so it can be serialized and restored later. The dictionaries are created in the constructor and
 * created again after deserialization if they are missing, so callers can index them without null
 * checks. The four properties without DataMember are not part of the contract and come back with
 * their default values after a round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server.Logic
{
    [DataContract]
    public class LantavoNotificationManagerPersistentData
    {
        [DataMember]
        public long HostPrinterId { get; set; }

        [DataMember]
        public LantavoPrinterErrors LastPrinterStateError { get; set; }

        [DataMember]
        public LantavoPrinterWarnings LastPrinterStateWarning { get; set; }

        [DataMember]
        public LantavoPrinterActivities LastPrinterStateActivities { get; set; }

        /// <summary>
        /// Keyed by a uint value; the private setter means only the constructor and the
        /// deserialization hook replace the dictionary instance.
        /// </summary>
        [DataMember]
        public Dictionary<uint, LantavoCartridgeErrors> LastCartridgeErrors { get; private set; }

        [DataMember]
        public Dictionary<uint, LantavoCartridgeWarnings> LastCartridgeWarnings { get; private set; }

        [DataMember]
        public Dictionary<uint, LantavoFeederErrors> LastFeederErrors { get; private set; }

        [DataMember]
        public Dictionary<uint, LantavoFeederWarnings> LastFeederWarnings { get; private set; }

        /// <summary>
        /// Unlike the other dictionaries this one is keyed by int; each entry records a counter and
        /// a sending time.
        /// </summary>
        [DataMember]
        public Dictionary<int, LantavoLastNotificationSendData> LastSendingData { get; private set; }

        /// <summary>
        /// This property and the three below have no DataMember attribute, so they are not
        /// serialized; after deserialization they hold their type defaults (false for the
        /// booleans).
        /// </summary>
        public LantavoCartridgeWarnings LastWebStateWarning { get; set; }

        public LantavoCartridgeErrors LastWebStateError { get; set; }

        public bool LastRequiresDeckSetting { get; set; }

        public bool LastRequiresShortPaperConfirmation { get; set; }

        public LantavoNotificationManagerPersistentData()
        {
            LastCartridgeErrors = new Dictionary<uint, LantavoCartridgeErrors>();
            LastCartridgeWarnings = new Dictionary<uint, LantavoCartridgeWarnings>();
            LastFeederErrors = new Dictionary<uint, LantavoFeederErrors>();
            LastFeederWarnings = new Dictionary<uint, LantavoFeederWarnings>();
            LastSendingData = new Dictionary<int, LantavoLastNotificationSendData>();
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so a stream that lacks one of these
        /// members would leave its dictionary null; this hook replaces any null one with an empty
        /// dictionary.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (LastCartridgeErrors == null) LastCartridgeErrors = new Dictionary<uint, LantavoCartridgeErrors>();
            if (LastCartridgeWarnings == null) LastCartridgeWarnings = new Dictionary<uint, LantavoCartridgeWarnings>();
            if (LastFeederErrors == null) LastFeederErrors = new Dictionary<uint, LantavoFeederErrors>();
            if (LastFeederWarnings == null) LastFeederWarnings = new Dictionary<uint, LantavoFeederWarnings>();
            if (LastSendingData == null) LastSendingData = new Dictionary<int, LantavoLastNotificationSendData>();
        }
    }

    /// <summary>
    /// Pairs a total counter value with the time it was sent; both members are serialized.
    /// </summary>
    [DataContract]
    public class LantavoLastNotificationSendData
    {
        [DataMember]
        public long TotalCounter { get; set; }

        [DataMember]
        public DateTime SendingDate { get; set; }
    }
}
