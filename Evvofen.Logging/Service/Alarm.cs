/*
 * Models alarms for the JSON log service. An Alarm groups the activation intervals recorded for
 * one alarm id, and its nested Event holds the fields read from one controller log record.
 * Event.Builder fills a single reused Event for each record through a fixed property selector. A
 * caller must copy those fields into an Alarm and its Activation entries before it reads the next
 * record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json;

namespace Evvofen.Logging.Service
{
    public sealed class Alarm
    {
        public long EventRecordId { get; set; }
        public Guid AlarmId { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Written to JSON under the name activation. The parameterless constructor makes it an
        /// empty list, so callers can add to it without a null check.
        /// </summary>
        [JsonProperty("activation")]
        public List<Activation> ActivationCollection { get; set; }

        public Alarm()
        {
            this.ActivationCollection = new List<Activation>();
        }

        internal Alarm(long eventRecordId, Guid alarmId, string description)
            : this()
        {
            EventRecordId = eventRecordId;
            AlarmId = alarmId;
            Description = description;
        }

        /// <summary>
        /// Takes the record id, alarm id and description from the event it is built from, leaving
        /// the activation list empty.
        /// </summary>
        internal Alarm(Event eventRecord) : this(eventRecord.EventRecordId, eventRecord.AlarmId, eventRecord.Description)
        {
        }

        public sealed class Activation
        {
            public Guid PlayInstanceId { get; set; }
            public DateTime? StartTime { get; set; }
            public DateTime? StopTime { get; set; }

            public Activation() { }
            /// <summary>
            /// Only the start is filled here; StopTime is left null.
            /// </summary>
            internal Activation(Guid playInstanceId, DateTime startTime)
            {
                PlayInstanceId = playInstanceId;
                StartTime = startTime;
            }
        }

        internal sealed class Event
        {
            internal sealed class Builder : EventEnumerator<Event>.IEventBuilder
            {
                /// <summary>
                /// Every call shares one Event instance, so each record overwrites the previous
                /// values and the enumerator's Current is the same object each time; copy its
                /// fields before the next MoveNext.
                /// </summary>
                private readonly Event alarmEvent;
                public Builder() { alarmEvent = new Event(); }
                public Event BuildEventFromLogEntry(EventLogRecord record)
                {
                    alarmEvent.EventTypeId = record.Id;
                    alarmEvent.EventRecordId = record.RecordId.GetValueOrDefault();
                    alarmEvent.EventCreationTime = record.TimeCreated.GetValueOrDefault();

                    // Values come back in selector order: index 0 is id, 1 is playInstanceId, 2 is
                    // description and 3 is state. Guid.Parse throws if id or playInstanceId is
                    // missing or is not a GUID.
                    var values = record.GetPropertyValues(propertyFilter);
                    alarmEvent.AlarmId = Guid.Parse((string)values[0]);
                    alarmEvent.PlayInstanceId = Guid.Parse((string)values[1]);
                    alarmEvent.Description = (string)values[2];
                    alarmEvent.State = (string)values[3];

                    return alarmEvent;
                }
            }

            private static readonly EventLogPropertySelector propertyFilter = new EventLogPropertySelector(new[]
            {
                "Event/EventData/Data[@Name='id']",
                "Event/EventData/Data[@Name='playInstanceId']",
                "Event/EventData/Data[@Name='description']",
                "Event/EventData/Data[@Name='state']"
            });

            #region EventData Instance
            public int EventTypeId { get; private set; }
            public long EventRecordId { get; private set; }
            public DateTime EventCreationTime { get; private set; }

            public Guid AlarmId { get; private set;}
            public Guid PlayInstanceId { get; private set; }
            public string Description { get; private set; }
            public string State { get; private set; }

            #endregion
        }
    }
}
