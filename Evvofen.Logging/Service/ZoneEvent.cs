/*
 * Describes one zone state change read from the zone log: its record id, time, new state and
 * affected zones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace Evvofen.Logging.Service
{
    public class ZoneEvent
    {
        // Raw Properties
        public long EventRecordId { get; set; }
        public DateTime ChangedTime { get; set; }

        public string NewState { get; set; }
        public string ZonesAffected { get; set; }

        public ZoneEvent() {}
        internal ZoneEvent(long eventRecordId, DateTime changedTime, String newState, string zonesAffected) {
            EventRecordId = eventRecordId;
            ChangedTime = changedTime;
            NewState = newState;
            ZonesAffected = zonesAffected;
        }

        // Property Select Filter
        private static readonly EventLogPropertySelector propertyFilter = new EventLogPropertySelector(new[]
        {
            "Event/EventData/Data[@Name='newState']",
            "Event/EventData/Data[@Name='affectedZones']"
        });

        /// <summary>
        /// Makes a new ZoneEvent for each record rather than reusing one. A missing record id
        /// becomes 0, a missing creation time becomes DateTime.MinValue, and the two values are
        /// read in selector order, newState then affectedZones.
        /// </summary>
        internal static ZoneEvent Builder(EventLogRecord rec) {
            var values = rec.GetPropertyValues(propertyFilter);
            return new ZoneEvent(rec.RecordId.GetValueOrDefault(), rec.TimeCreated.GetValueOrDefault(), (string)values[0], (string)values[1]);
        }
    }
}
