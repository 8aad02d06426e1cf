/*
 * Models announcements for the JSON log service. An Announcement holds scheduling data, a removal
 * time and a list of routed playback intervals, and its nested Event carries the fields read from
 * one announcement log record. Event.Builder parses a record through a six-item property selector
 * into one reused Event, and the Announcement and Activation constructors copy those fields out.
 * PlayInstanceId and Source default to Guid.Empty or an empty string when the record lacks them;
 * the other fields are taken as read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json;

namespace Evvofen.Logging.Service
{
    public sealed class Announcement
    {
        public long EventRecordId { get; set; }
        public Guid AnnouncementId { get; set; }
        public DateTime? CreationTime { get; set; }
        public DateTime? RemovedTime { get; set; }
        public string Type { get; set; }
        public string DesiredZones { get; set; }

        /// <summary>
        /// Written to JSON as activation; every constructor starts it as an empty list.
        /// </summary>
        [JsonProperty("activation")]
        public List<Activation> ActivationCollection { get; set; }

        public Announcement() { this.ActivationCollection = new List<Activation>(); }
        /// <summary>
        /// Builds an announcement known only by its ids, with CreationTime, Type and DesiredZones
        /// left null. The provider uses it when an event arrives for an announcement whose
        /// scheduling event was not read.
        /// </summary>
        internal Announcement(long eventRecordId, Guid announcementId) : this()
        {
            EventRecordId = eventRecordId;
            AnnouncementId = announcementId;
        }

        /// <summary>
        /// Chains to the id constructor, then adds type and desired zones; the non-nullable
        /// creation time becomes a set CreationTime.
        /// </summary>
        internal Announcement(long eventRecordId, Guid announcementId, string announcementType, DateTime creationTime, String desiredZones) : this(eventRecordId, announcementId)
        {
            Type = announcementType;
            CreationTime = creationTime;
            DesiredZones = desiredZones;
            ActivationCollection = new List<Activation>();
        }

        internal Announcement(Event eventRecord) : this(eventRecord.EventRecordId, eventRecord.AnnouncementId, eventRecord.AnnouncementType, eventRecord.EventCreationTime, eventRecord.DesiredZones) { }

        public sealed class Activation
        {
            public Guid PlayInstanceId { get; set; }
            public DateTime? RoutedTime { get; set; }
            public DateTime? EndedTime { get; set; }
            public string ActiveZones { get; set; }
            public string Source { get; set; }

            public Activation() { }
            /// <summary>
            /// RoutedTime is set on creation; EndedTime is left null here.
            /// </summary>
            internal Activation(Guid playInstanceId, string source, String activeZones, DateTime routedTime)
            {
                PlayInstanceId = playInstanceId;
                Source = source;
                ActiveZones = activeZones;
                RoutedTime = routedTime;
            }

            /// <summary>
            /// Copies from the event and uses the record's creation time as the routed time.
            /// PlayInstanceId and Source may be Guid.Empty or an empty string when the record
            /// lacked them.
            /// </summary>
            internal Activation(Event eventRecord) : this(eventRecord.PlayInstanceId, eventRecord.Source, eventRecord.ActiveZones, eventRecord.EventCreationTime) { }
        }

        internal sealed class Event
        {
            internal sealed class Builder : EventEnumerator<Event>.IEventBuilder
            {
                /// <summary>
                /// Every call shares one Event instance and overwrites it, so a caller must copy
                /// the values out before reading the next record.
                /// </summary>
                private readonly Event announcementEvent;
                public Builder() { announcementEvent = new Event(); }
                public Event BuildEventFromLogEntry(EventLogRecord record)
                {
                    announcementEvent.EventTypeId = record.Id;
                    announcementEvent.EventRecordId = record.RecordId.GetValueOrDefault();
                    announcementEvent.EventCreationTime = record.TimeCreated.GetValueOrDefault();

                    // The six values follow selector order: id, playInstanceId, type,
                    // desiredZones, description, activeZones. Only indexes 1 and 4 are checked for
                    // null. Guid.Parse on index 0 throws if the id is missing or malformed, and a
                    // non-null index 1 must also parse as a GUID.
                    var values = record.GetPropertyValues(propertyFilter);
                    announcementEvent.AnnouncementId = Guid.Parse((string) values[0]);
                    announcementEvent.PlayInstanceId = (values[1] != null) ? Guid.Parse((string) values[1]) : Guid.Empty; // Some event types don't contain anything that makes sense for a PlayInstanceId
                    announcementEvent.AnnouncementType = (string) values[2];
                    announcementEvent.DesiredZones = (string) values[3];
                    announcementEvent.Source = (values[4] != null) ? (string) values[4] : String.Empty; // Some event types to not contain a Source
                    announcementEvent.ActiveZones = (string) values[5];
                    return announcementEvent;
                }
            }

            private static readonly EventLogPropertySelector propertyFilter = new EventLogPropertySelector(new[]
            {
                "Event/EventData/Data[@Name='id']",
                "Event/EventData/Data[@Name='playInstanceId']",
                "Event/EventData/Data[@Name='type']",
                "Event/EventData/Data[@Name='desiredZones']",
                "Event/EventData/Data[@Name='description']",
                "Event/EventData/Data[@Name='activeZones']"
            });


            public int EventTypeId { get; private set; }
            public long EventRecordId { get; private set; }
            public DateTime EventCreationTime { get; private set; }
            public Guid AnnouncementId { get; private set; }
            public Guid PlayInstanceId { get; private set; }
            public string AnnouncementType { get; private set; }
            public string Source { get; private set; }
            public string DesiredZones { get; private set; }
            public string ActiveZones { get; private set; }

            public Event() { }
        }
    }
}
