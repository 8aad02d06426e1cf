using System;
using System.Diagnostics;
using Microsoft.Diagnostics.Tracing;

namespace Evvofen.Logging.Etw
{
    [EventSource(Name = ControllerEventSource.En54EventSourceName)]
    public sealed class ControllerEventSource : SingletonEventSource<ControllerEventSource>
    {
        /// <summary>
        /// The provider name must match the one enabled in ETW sessions, including case.
        /// </summary>
        public const string En54EventSourceName = "EVVOFENAudio-EN54-Controller";

        public const int AnnouncementStateChangedEventId = 1;
        public const int AnnouncementStateTransitionEventId = 2;
        public const int AlarmStateChangedEventId = 3;

        /// <summary>
        /// Keyword values are bit flags, each a distinct power of two, so sessions can combine them
        /// in a mask; a new keyword needs an unused bit.
        /// </summary>
        public class Keywords
        {
            /// <summary>
            /// Communication between controller and other system elements.
            /// </summary>
            public const EventKeywords Communication = (EventKeywords)0x0001;

            /// <summary>
            /// Controller activity related to device supervision (not commands)
            /// </summary>
            public const EventKeywords Devices = (EventKeywords)0x0002;

            /// <summary>
            /// Routing of announcements / configuration changes
            /// </summary>
            public const EventKeywords Routing = (EventKeywords)0x0004;

            /// <summary>
            /// Changes to state of an announcement
            /// </summary>
            public const EventKeywords Announcement = (EventKeywords)0x0008;

            /// <summary>
            /// Control commands received from clients
            /// </summary>
            public const EventKeywords Commands = (EventKeywords)0x0010;

            /// <summary>
            /// Faults associated with device supervision
            /// </summary>
            public const EventKeywords Supervision = (EventKeywords)0x0020;
        }

        public ControllerEventSource()
            : base(runAsStandalone: true)
        {
        }

        /// <summary>
        /// Logs that the state of an announcement has been changed by the controller
        /// </summary>
        [Event(AnnouncementStateChangedEventId, Level = EventLevel.Informational, Keywords = Keywords.Announcement, Channel = EventChannel.Debug)]
        public void AnnouncementStateChanged(string id, string state)
        {
            if (IsEnabled())
            {
                WriteEvent(AnnouncementStateChangedEventId, id, state);
            }
        }

        [NonEvent]
        public void AnnouncementStateChanged(Guid id, string state)
        {
            if (IsEnabled())
            {
                AnnouncementStateChanged(id.ToString(), state);
            }
        }

        /// <summary>
        /// Logs that an announcement has changed state.  We log the old state here to make it easier for clients to correlate announcement status messages with particular states of an announcement.
        /// For this event the "from" and "to" states are in the payload of the event rather then the event name itself (unlike standard state names in .NET EventSource).
        /// </summary>
        [Event(AnnouncementStateTransitionEventId, Level = EventLevel.Verbose, Keywords = Keywords.Announcement, Channel = EventChannel.Debug)]
        public void AnnouncementStateTransition(string id, string transitionFrom, string transitionTo)
        {
            // Checks the exact level, keyword and channel of this Verbose event, so the string
            // conversions and the write are skipped unless a session actually wants it.
            if (IsEnabled(EventLevel.Verbose, Keywords.Announcement, EventChannel.Debug))
            {
                WriteEvent(AnnouncementStateTransitionEventId, id, transitionFrom, transitionTo);
            }
        }

        [NonEvent]
        public void AnnouncementStateTransition(Guid id, string transitionFrom, string transitionTo)
        {
            // Uses the same check as the string overload, so the Guid is formatted only when the
            // event would be written.
            if (IsEnabled(EventLevel.Verbose, Keywords.Announcement, EventChannel.Debug))
            {
                AnnouncementStateTransition(id.ToString(), transitionFrom, transitionTo);
            }
        }

        /// <summary>
        /// Alarm state is LogAlways on the Operational channel under the Commands keyword, unlike
        /// the Debug announcement events above.
        /// </summary>
        [Event(AlarmStateChangedEventId, Level = EventLevel.LogAlways, Keywords = Keywords.Commands, Channel = EventChannel.Operational)]
        public void AlarmStateChanged(string id, string playInstanceId, string description, string state)
        {
            if (IsEnabled())
            {
                WriteEvent(AlarmStateChangedEventId, id, playInstanceId, description, state);
            }
        }

        [NonEvent]
        public void AlarmStateChanged(Guid id, Guid playInstanceId, string description, string state)
        {
            // Converts both Guids to strings only when enabled, then writes the same event as the
            // string overload.
            if (IsEnabled())
            {
                AlarmStateChanged(id.ToString(), playInstanceId.ToString(), description, state);
            }
        }
    }
}
