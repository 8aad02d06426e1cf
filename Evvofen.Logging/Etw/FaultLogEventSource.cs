using System;
using Microsoft.Diagnostics.Tracing;
using System.Security;
using System.Collections.Generic;

namespace Evvofen.Logging.Etw
{
    [EventSource(Name = FaultLogEventSource.EventSourceName)]
    public sealed class FaultLogEventSource : SingletonEventSource<FaultLogEventSource>
    {
        /// <summary>
        /// The provider name must match the one enabled in ETW sessions, including case.
        /// </summary>
        public const string EventSourceName = "EVVOFENAudio-EN54-Fault-Log";
        public const int FaultOccurredEventId = 1;
        public const int FaultClearedEventId = 2;

        public FaultLogEventSource()
            : base(runAsStandalone: true)
        {
        }

        [Event(FaultOccurredEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void FaultOccurred(string id, int faultNumber, string description)
        {
            // Thrown whether or not the provider is enabled, so a missing id is reported to the
            // caller even with no listener.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("id cannot be null or empty when logging events");
            }

            if (IsEnabled())
            {
                // EventSource will throw a crash for nulls (when building EventData[], only for managed code)
                if (description == null)
                {
                    description = string.Empty;
                }

                WriteEvent(FaultOccurredEventId, id, faultNumber, description);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void FaultOccurred(Guid id, int faultNumber, string description)
        {
            if (IsEnabled())
            {
                FaultOccurred(id.ToString(), faultNumber, description);
            }
        }

        /// <summary>
        /// Log a batch of fault states all at once
        /// </summary>
        /// <param name="faultGenerator">A function that returns tuples of (id,order,faultNumber,description)</param>
        [NonEvent]
        public void FaultOccurred(Func<IEnumerable<Tuple<Guid, int, int, string>>> faultGenerator)
        {
            if (IsEnabled())
            {
                // The generator is invoked only when enabled; each tuple produces its own event.
                foreach (var fault in faultGenerator())
                {
                    FaultOccurred(fault.Item1.ToString(), fault.Item3, fault.Item4);
                }
            }
        }

        [Event(FaultClearedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void FaultCleared(string id, int faultNumber, string description)
        {
            // Thrown whether or not the provider is enabled, so a missing id is reported to the
            // caller even with no listener.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("id cannot be null or empty when logging events");
            }

            if (IsEnabled())
            {
                // EventSource will throw a crash for nulls (when building EventData[], only for managed code)
                if (description == null)
                {
                    description = string.Empty;
                }

                WriteEvent(FaultClearedEventId, id, faultNumber, description);
            }
        }

        // Need a NonEvent overload that accepts an ID for interop
        [NonEvent]
        public void FaultCleared(Guid id, int faultNumber, string description)
        {
            if (IsEnabled())
            {
                FaultCleared(id.ToString(), faultNumber, description);
            }
        }

        /// <summary>
        /// Log a batch of cleared fault states all at once
        /// </summary>
        /// <param name="clearGenerator">A function that returns tuples of (id,faultNumber,description)</param>
        [NonEvent]
        public void FaultCleared(Func<IEnumerable<Tuple<Guid, int, string>>> clearGenerator)
        {
            if (IsEnabled())
            {
                // The generator is invoked only when enabled; each tuple produces its own event.
                foreach (var fault in clearGenerator())
                {
                    FaultCleared(fault.Item1.ToString(), fault.Item2, fault.Item3);
                }
            }
        }
    }
}
