using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace Evvofen.Logging
{
    /// <summary>
    /// Forward-only enumerator over an event log query that turns each record into TEvent through a
    /// builder delegate. It owns the reader, so callers must dispose it.
    /// </summary>
    public sealed class EventEnumerator<TEvent> : IEnumerator<TEvent>
    {
        private readonly EventLogQuery query;
        private readonly EventLogReader reader;
        private readonly EventBuilder eventBuilder;
        private TEvent current;
        private bool disposed;

        public EventEnumerator(string queryString, IEventBuilder eventBuilder) : this(queryString, eventBuilder.BuildEventFromLogEntry) { }

        public EventEnumerator(string queryString, EventBuilder eventBuilder)
        {
            // An empty path with PathType.LogName lets the query XML name its own channel in its
            // Select element.
            query = new EventLogQuery(string.Empty, PathType.LogName, queryString);
            reader = new EventLogReader(query);
            this.eventBuilder = eventBuilder;
        }

        // Public Delegate for converting Windows EventLogRecord into custom EventLogEvent
        public delegate TEvent EventBuilder(EventLogRecord record);

        #region IEnumerator<TEvent> Members

        public TEvent Current { get { return current; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext()
        {
            // ReadEvent returns null once the query has no more records, and that ends
            // enumeration.
            EventLogRecord record = (EventLogRecord) reader.ReadEvent();
            // Current keeps the last built event after the end, because it is only replaced when a
            // record is read. The builder copies what it needs, so the record is released at once.
            if (record != null) { using (record) { current = eventBuilder(record); } }
            return record != null;
        }

        /// <summary>
        /// The reader only moves forward, so enumeration cannot restart.
        /// </summary>
        void IEnumerator.Reset() { throw new NotSupportedException("MSDN says I don't have to do this, so..."); }

        public void Dispose()
        {
            // Guard so a repeated Dispose does not dispose the reader twice.
            if (disposed) { return; }
            reader.Dispose();
            disposed = true;
        }
        #endregion


        // Public Interface to be used for a Factory Pattern to build events from log records.
        public interface IEventBuilder
        {
            TEvent BuildEventFromLogEntry(EventLogRecord record);
        }
    }
}
