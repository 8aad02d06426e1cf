using System;
using System.Collections.Generic;
using Microsoft.Diagnostics.Tracing;

namespace Evvofen.Logging.Etw
{
    [EventSource(Name = EventSourceName)]
    public sealed class ZoneActivityLogEventSource : SingletonEventSource<ZoneActivityLogEventSource>
    {
        /// <summary>
        /// The provider name must match the one enabled in ETW sessions, including case.
        /// </summary>
        public const string EventSourceName = "EVVOFENAudio-EN54-Zone-Log";

        public const int ZoneStateChangedEventId = 1;
        public const int ZoneBulkStateChangedEventId = 2;

        public ZoneActivityLogEventSource()
            : base(runAsStandalone: true)
        {
        }

        [Event(ZoneStateChangedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void ZoneStateChanged(string id, int order, string description, string newState)
        {
            // The id check runs before IsEnabled, so a missing id throws even when no one is
            // listening.
            if (string.IsNullOrEmpty(id))
            {
                throw new System.ArgumentException("id cannot be null or empty when logging events");
            }

            if (IsEnabled())
            {
                // EventSource will throw a crash for nulls (when building EventData[], only for managed code)
                if (description == null)
                {
                    description = string.Empty;
                }

                if (newState == null)
                {
                    newState = string.Empty;
                }
                WriteEvent(ZoneStateChangedEventId, id, order, description, newState);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void ZoneStateChanged(Guid id, int order, string description, string newState)
        {
            // Checking IsEnabled first avoids formatting the Guid when nothing is listening.
            if (IsEnabled())
            {
                ZoneStateChanged(id.ToString(), order, description, newState);
            }
        }

        /// <summary>
        /// Log a batch of zone state changes at once
        /// </summary>
        /// <param name="generator">A function that returns tuples of (id,order,description,newState)</param>
        [NonEvent]
        public void ZoneStateChanged(Func<IEnumerable<Tuple<Guid, int, string, string>>> generator)
        {
            // The generator is invoked only when enabled, so building the batch costs nothing when
            // tracing is off; each item is logged as a separate event.
            if (IsEnabled())
            {
                foreach (var state in generator())
                {
                    ZoneStateChanged(state.Item1, state.Item2, state.Item3, state.Item4);
                }
            }
        }

        [Event(ZoneBulkStateChangedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void ZoneBulkStateChanged(string newState, string affectedZones)
        {
            // Because empty or null newState already throws, the null substitution below never
            // applies to it; affectedZones is not substituted and is passed as is.
            if (string.IsNullOrEmpty(newState))
            {
                throw new System.ArgumentException("new state of zones cannot be null or empty when logging zone state change events");
            }

            if (IsEnabled())
            {
                // EventSource will throw a crash for nulls (when building EventData[], only for managed code)
                if (newState == null)
                {
                    newState = string.Empty;
                }

                WriteEvent(ZoneBulkStateChangedEventId, newState, affectedZones);
            }
        }

        /// <summary>
        /// Supports logging a change to many zones at once by accepting a function that will serialize the affected zone IDs only when the event is enabled
        /// </summary>
        [NonEvent]
        public void ZoneBulkStateChanged(string newState, Func<string> affectedZonesSerializer)
        {
            // The serializer runs only when enabled, so large zone lists are not formatted unless
            // a listener wants them.
            if (IsEnabled())
            {
                string affectedZones = affectedZonesSerializer();
                ZoneBulkStateChanged(newState, affectedZones);
            }
        }
    }
}
