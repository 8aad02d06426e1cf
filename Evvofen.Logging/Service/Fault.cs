/*
 * Models faults for the JSON log service. A Fault carries the id, description and number from the
 * fault log, plus occurred and cleared times that the provider fills in; its nested Event holds
 * the fields read from one log record. Event.Builder parses a record through a three-item property
 * selector into one reused Event, which the internal Fault constructor copies. Faults are equal by
 * FaultId but are ordered by occurred time and then by fault number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace Evvofen.Logging.Service
{
    public class Fault : IComparable<Fault>, IEquatable<Fault>
    {
        // Raw Data Members
        public long EventRecordId { get; set; }
        public Guid FaultId { get; set; }
        public string Description { get; set; }
        public int FaultNumber { get; set; }

        // Augmented Collection Data Members
        public DateTime? OccurredTime { get; set; }
        public DateTime? ClearedTime { get; set; }

        public Fault() { }
        // Convenience initializer for initialziation from Raw Event Type
        internal Fault(Event @event)
        {
            EventRecordId = @event.EventRecordId;
            FaultId = @event.FaultId;
            Description = @event.Description;
            FaultNumber = @event.FaultNumber;
        }

        public int CompareTo(Fault other)
        {
            if (other == null) { return 1; }

            // A null OccurredTime counts as DateTime.MinValue, so a fault seen only as cleared
            // sorts before any fault with an occurred time. Equal times fall back to FaultNumber.
            var result = (OccurredTime ?? DateTime.MinValue).CompareTo(other.OccurredTime ?? DateTime.MinValue);
            if (result == 0)
            {
                result = this.FaultNumber.CompareTo(other.FaultNumber);
            }
            return result;
        }

        public bool Equals(Fault other)
        {
            if (other == null)
                return false;
            if (!ReferenceEquals(this, other))
            {
                // Distinct instances are equal when their FaultId matches, regardless of times or
                // description, which agrees with the FaultId-based GetHashCode.
                return FaultId.Equals(other.FaultId);
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Fault);
        }

        public override int GetHashCode()
        {
            return FaultId.GetHashCode();
        }


        internal sealed class Event
        {
            internal sealed class Builder : EventEnumerator<Event>.IEventBuilder
            {
                /// <summary>
                /// Every call shares and overwrites this Event, so its values must be copied before
                /// the next record is read.
                /// </summary>
                private readonly Event faultEvent;
                public Builder() { faultEvent = new Event(); }
                public Event BuildEventFromLogEntry(EventLogRecord record)
                {
                    faultEvent.EventTypeId = record.Id;
                    faultEvent.EventRecordId = record.RecordId.GetValueOrDefault();
                    faultEvent.EventCreationTime = record.TimeCreated.GetValueOrDefault();

                    // Values follow selector order. The cast at index 2 requires the faultNumber
                    // data to be a boxed int, and Guid.Parse throws if the id is missing or not a
                    // GUID.
                    var values = record.GetPropertyValues(propertyFilter);
                    faultEvent.FaultId = Guid.Parse((string) values[0]);
                    faultEvent.Description = (string) values[1];
                    faultEvent.FaultNumber = (int) values[2];

                    return faultEvent;
                }
            }

            private static readonly EventLogPropertySelector propertyFilter = new EventLogPropertySelector(new[]
            {
                "Event/EventData/Data[@Name='id']",
                "Event/EventData/Data[@Name='description']",
                "Event/EventData/Data[@Name='faultNumber']"
            });


            #region EventData Instance
            public int EventTypeId { get; private set; }
            public long EventRecordId { get; private set; }
            public DateTime EventCreationTime { get; private set; }

            public Guid FaultId { get; private set; }
            public string Description { get; set; }
            public int FaultNumber { get; set; }
            #endregion


            /// <summary>
            /// Private, so only the nested Builder creates instances.
            /// </summary>
            private Event() {}
        }
    }
}
