/*
 * Holds one user-activity log entry and the static builder that turns an event log record into it.
 * The builder reads six named EventData fields through a shared property selector, maps the event
 * id to a name through a lookup table, and fills a new instance; the user-activity provider passes
 * it to the enumerator as its delegate.
 */
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace Evvofen.Logging.Service
{
    public class UserActivityEvent
    {
        /// <summary>
        /// Zero when the record carries no record id, because Builder uses GetValueOrDefault.
        /// </summary>
        public long EventRecordId { get; set; }
        public System.DateTime ActivityTime { get; set; }
        /// <summary>
        /// Name taken from the lookup table by event id, for example id 8 gives "AlarmStarted".
        /// </summary>
        public string ActivityType { get; set; }

        public string User { get; set; }
        public string ActivityLocation { get; set; }
        public string FaultsAffected { get; set; }
        public string AlarmDescription { get; set; }
        public string NewZoneState { get; set; }
        public string ZonesAffected { get; set; }


        // Lookup table for the Event Type
        private static readonly string[] EventTypeLookup = new string[]
            {
                "Unused",
                "LoggedIn",
                "LoggedOut",
                "LoginFailed",
                "FaultsCleared",
                "AllFaultsCleared",
                "WarningsCleared",
                "AllWarningsCleared",
                "AlarmStarted",
                "AlarmSilenced",
                "AllAlarmsSilenced",
                "ZonesChanged",
                "SystemReset",
                "SystemShutdown",
                "SilenceAlertPressed",
                "SilenceAlertExpired"
            };

        /// <summary>
        /// Order must match values[0..5] in Builder.
        /// </summary>
        private static readonly EventLogPropertySelector PropertyFilter = new EventLogPropertySelector(new[]
        {
            "Event/EventData/Data[@Name='user']",
            "Event/EventData/Data[@Name='source']",
            "Event/EventData/Data[@Name='affectedFaults']",
            "Event/EventData/Data[@Name='alarmDescription']",
            "Event/EventData/Data[@Name='change']",
            "Event/EventData/Data[@Name='affectedZones']"
        });

        /// <summary>
        /// Builds a new object for each record, unlike the builders that reuse one instance, so
        /// results can be collected directly.
        /// </summary>
        internal static UserActivityEvent Builder(EventLogRecord rec)
        {
            // The values come back in the selector's order, so values[0] is the user and values[5]
            // is the affected zones.
            var values = rec.GetPropertyValues(PropertyFilter);

            // The event id indexes the lookup table directly, so ids 0 to 15 have names; a null or
            // empty user becomes "Unknown User".
            return new UserActivityEvent
            {
                EventRecordId = rec.RecordId.GetValueOrDefault(),
                ActivityTime = rec.TimeCreated.GetValueOrDefault(),
                ActivityType = EventTypeLookup[rec.Id],
                User = string.IsNullOrEmpty((string) values[0]) ? "Unknown User" : (string) values[0],
                ActivityLocation = (string) values[1],
                FaultsAffected = (string)values[2],
                AlarmDescription = (string)values[3],
                NewZoneState = (string)values[4],
                ZonesAffected = (string)values[5]
            };
        }

        /// <summary>
        /// Builder's object initializer relies on this parameterless constructor.
        /// </summary>
        public UserActivityEvent() { }
    }
}
