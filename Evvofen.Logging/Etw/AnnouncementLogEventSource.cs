using System;
using Microsoft.Diagnostics.Tracing;

namespace Evvofen.Logging.Etw
{
    [EventSource(Name = EventSourceName)]
    public sealed class AnnouncementLogEventSource : SingletonEventSource<AnnouncementLogEventSource>
    {
        /// <summary>
        /// The provider name must match the one enabled in ETW sessions, including case.
        /// </summary>
        public const string EventSourceName = "EVVOFENAudio-EN54-Announcement-Log";

        public const int AnnouncementScheduledEventId = 1;
        public const int AnnouncementRemovedEventId = 2;
        public const int AnnouncementRoutedEventId = 3;
        public const int AnnouncementRouteEndedEventId = 4;

        public AnnouncementLogEventSource()
            : base(runAsStandalone: true)
        {
        }

        [Event(AnnouncementScheduledEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AnnouncementScheduled(string id, string type, string description, string desiredZones)
        {
            // These events do not replace null strings before WriteEvent, unlike the zone and
            // fault sources, so callers should pass non-null values.
            if (IsEnabled())
            {
                WriteEvent(AnnouncementScheduledEventId, id, type, description, desiredZones);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void AnnouncementScheduled(Guid id, string type, string description, string desiredZones)
        {
            if (IsEnabled())
            {
                AnnouncementScheduled(id.ToString(), type, description, desiredZones);
            }
        }

        /// <summary>
        /// Supports logging the desired zones by passing a function that will serialize the zone IDs only when the event is enabled
        /// </summary>
        /// <param name="desiredZonesSerializer">A function that will serialize the desired zones</param>
        [NonEvent]
        public void AnnouncementScheduled(Guid id, string type, string description, Func<string> desiredZonesSerializer)
        {
            // The serializer runs only when enabled, so the zone list is built only if someone is
            // listening.
            if (IsEnabled())
            {
                string desiredZones = desiredZonesSerializer();
                AnnouncementScheduled(id.ToString(), type, description, desiredZones);
            }
        }

        [Event(AnnouncementRemovedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AnnouncementRemoved(string id)
        {
            if (IsEnabled())
            {
                WriteEvent(AnnouncementRemovedEventId, id);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void AnnouncementRemoved(Guid id)
        {
            if (IsEnabled())
            {
                AnnouncementRemoved(id.ToString());
            }
        }

        [Event(AnnouncementRoutedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AnnouncementRouted(string id, string playInstanceId, string description, string activeZones)
        {
            if (IsEnabled())
            {
                WriteEvent(AnnouncementRoutedEventId, id, playInstanceId, description, activeZones);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void AnnouncementRouted(Guid id, Guid playInstanceId, string description, string activeZones)
        {
            // Both Guids are converted to strings so this overload writes the same event, with the
            // same payload shape, as the string form.
            if (IsEnabled())
            {
                AnnouncementRouted(id.ToString(), playInstanceId.ToString(), description, activeZones);
            }
        }

        /// <summary>
        /// Supports logging the current active zones by passing a function that will serialize the zone IDs only when the event is enabled
        /// </summary>
        /// <param name="activeZonesSerializer">A function that will serialize the current active zones</param>
        [NonEvent]
        public void AnnouncementRouted(Guid id, Guid playInstanceId, string description, Func<string> activeZonesSerializer)
        {
            // The serializer runs only when enabled, so the zone list is built only if someone is
            // listening.
            if (IsEnabled())
            {
                string activeZones = activeZonesSerializer();
                AnnouncementRouted(id.ToString(), playInstanceId.ToString(), description, activeZones);
            }
        }

        [Event(AnnouncementRouteEndedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AnnouncementRouteEnded(string id, string playInstanceId)
        {
            if (IsEnabled())
            {
                WriteEvent(AnnouncementRouteEndedEventId, id, playInstanceId);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void AnnouncementRouteEnded(Guid id, Guid playInstanceId)
        {
            if (IsEnabled())
            {
                AnnouncementRouteEnded(id.ToString(), playInstanceId.ToString());
            }
        }
    }
}
