// Stand-in for the Microsoft.Diagnostics.Tracing EventSource package, which no registry here serves
// (Mono's own System.Diagnostics.Tracing.EventSource does nothing). It holds only the members the
// project calls, with real in-process dispatch: an event goes to every listener that enabled its source
// at its level, and an event of the Admin or Operational channel is also appended to the stand-in
// event log '<source name>/Operational' (see EventLogStore), as Windows does for a registered provider.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Diagnostics.Tracing
{
    public enum EventLevel
    {
        LogAlways = 0,
        Critical = 1,
        Error = 2,
        Warning = 3,
        Informational = 4,
        Verbose = 5,
    }

    [Flags]
    public enum EventKeywords : long
    {
        None = 0,
    }

    public enum EventChannel : byte
    {
        None = 0,
        Admin = 16,
        Operational = 17,
        Analytic = 18,
        Debug = 19,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EventSourceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EventAttribute : Attribute
    {
        public EventAttribute(int eventId) { EventId = eventId; }

        public int EventId { get; private set; }
        public EventLevel Level { get; set; }
        public EventKeywords Keywords { get; set; }
        public EventChannel Channel { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NonEventAttribute : Attribute
    {
    }

    public class EventWrittenEventArgs : EventArgs
    {
        internal EventWrittenEventArgs(int eventId, object[] payload)
        {
            EventId = eventId;
            Payload = new ReadOnlyCollection<object>(payload);
        }

        public int EventId { get; private set; }
        public ReadOnlyCollection<object> Payload { get; private set; }
    }

    /// <summary>
    /// Learns of every source, those that exist when it is created and those created later, and
    /// receives the events of the sources it enabled.
    /// </summary>
    public abstract class EventListener
    {
        internal readonly Dictionary<EventSource, EventLevel> EnabledSources = new Dictionary<EventSource, EventLevel>();

        protected EventListener()
        {
            EventSource[] sources;
            lock (EventSource.Registry)
            {
                EventSource.Listeners.Add(this);
                sources = EventSource.Sources.ToArray();
            }

            foreach (var source in sources)
            {
                OnEventSourceCreated(source);
            }
        }

        public void EnableEvents(EventSource eventSource, EventLevel level)
        {
            lock (EventSource.Registry)
            {
                EnabledSources[eventSource] = level;
            }
        }

        protected internal virtual void OnEventSourceCreated(EventSource eventSource)
        {
        }

        protected internal abstract void OnEventWritten(EventWrittenEventArgs eventData);
    }

    public class EventSource
    {
        internal static readonly object Registry = new object();
        internal static readonly List<EventSource> Sources = new List<EventSource>();
        internal static readonly List<EventListener> Listeners = new List<EventListener>();

        private readonly bool throwOnEventWriteErrors;
        private readonly bool hasLoggedEvents;
        private readonly Dictionary<int, KeyValuePair<EventAttribute, ParameterInfo[]>> events =
            new Dictionary<int, KeyValuePair<EventAttribute, ParameterInfo[]>>();

        protected EventSource(bool throwOnEventWriteErrors)
        {
            this.throwOnEventWriteErrors = throwOnEventWriteErrors;
            var sourceAttribute = (EventSourceAttribute)Attribute.GetCustomAttribute(GetType(), typeof(EventSourceAttribute));
            Name = (sourceAttribute != null && sourceAttribute.Name != null) ? sourceAttribute.Name : GetType().Name;
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                var eventAttribute = (EventAttribute)Attribute.GetCustomAttribute(method, typeof(EventAttribute));
                if (eventAttribute != null)
                {
                    events[eventAttribute.EventId] = new KeyValuePair<EventAttribute, ParameterInfo[]>(eventAttribute, method.GetParameters());
                    hasLoggedEvents |= IsLogged(eventAttribute.Channel);
                }
            }

            EventListener[] listeners;
            lock (Registry)
            {
                Sources.Add(this);
                listeners = Listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                listener.OnEventSourceCreated(this);
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// True while a listener enabled this source, or while the source has events that the event
        /// log keeps (the event log always listens).
        /// </summary>
        public bool IsEnabled()
        {
            return hasLoggedEvents || ListenersAt(EventLevel.LogAlways).Any();
        }

        public bool IsEnabled(EventLevel level, EventKeywords keywords, EventChannel channel)
        {
            return IsLogged(channel) || ListenersAt(level).Any();
        }

        protected void WriteEvent(int eventId, string arg1)
        {
            Write(eventId, new object[] { arg1 ?? string.Empty });
        }

        protected void WriteEvent(int eventId, string arg1, string arg2)
        {
            Write(eventId, new object[] { arg1 ?? string.Empty, arg2 ?? string.Empty });
        }

        protected void WriteEvent(int eventId, string arg1, string arg2, string arg3)
        {
            Write(eventId, new object[] { arg1 ?? string.Empty, arg2 ?? string.Empty, arg3 ?? string.Empty });
        }

        /// <summary>
        /// Decodes each descriptor by the type of the matching parameter of the event method: UTF-16
        /// strings with their terminator, and Int32 values.
        /// </summary>
        protected unsafe void WriteEventCore(int eventId, int eventDataCount, EventData* data)
        {
            var parameters = events[eventId].Value;
            var payload = new object[eventDataCount];
            for (int i = 0; i < eventDataCount; i++)
            {
                if (parameters[i].ParameterType == typeof(string))
                {
                    payload[i] = Marshal.PtrToStringUni(data[i].DataPointer, data[i].Size / 2 - 1);
                }
                else if (parameters[i].ParameterType == typeof(int))
                {
                    payload[i] = Marshal.ReadInt32(data[i].DataPointer);
                }
                else
                {
                    throw new NotSupportedException("Unsupported event parameter type " + parameters[i].ParameterType);
                }
            }

            Write(eventId, payload);
        }

        private void Write(int eventId, object[] payload)
        {
            var @event = events[eventId];
            try
            {
                if (IsLogged(@event.Key.Channel))
                {
                    EventLogStore.Append(Name + "/Operational", eventId, @event.Value.Select(p => p.Name).ToArray(), payload);
                }

                var eventArgs = new EventWrittenEventArgs(eventId, payload);
                foreach (var listener in ListenersAt(@event.Key.Level))
                {
                    listener.OnEventWritten(eventArgs);
                }
            }
            catch (Exception)
            {
                if (throwOnEventWriteErrors)
                {
                    throw;
                }
            }
        }

        private static bool IsLogged(EventChannel channel)
        {
            return channel == EventChannel.Admin || channel == EventChannel.Operational;
        }

        /// <summary>
        /// The listeners that enabled this source at a level that takes events of the given level;
        /// LogAlways on either side matches any level.
        /// </summary>
        private List<EventListener> ListenersAt(EventLevel level)
        {
            lock (Registry)
            {
                return Listeners.Where(l =>
                {
                    EventLevel enabledLevel;
                    return l.EnabledSources.TryGetValue(this, out enabledLevel)
                        && (level == EventLevel.LogAlways || enabledLevel == EventLevel.LogAlways || level <= enabledLevel);
                }).ToList();
            }
        }

        protected internal struct EventData
        {
            public IntPtr DataPointer { get; set; }
            public int Size { get; set; }
        }
    }
}
