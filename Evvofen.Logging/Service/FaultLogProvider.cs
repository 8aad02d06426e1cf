/*
 * Builds the list of faults from the fault event log for a recent time window. Occurred events
 * create faults keyed by id. Cleared events set ClearedTime on the matching fault, or on a new
 * fault when the occurrence was not read. The result is returned as a JSON stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using Evvofen.Logging.Etw;

namespace Evvofen.Logging.Service
{
    class FaultLogProvider
    {
        /// <summary>
        /// The literal {0} argument survives this formatting as the placeholder for the window in
        /// milliseconds; for example, 60 minutes later becomes 3,600,000.
        /// </summary>
        private readonly string queryStringFormat = string.Format(@"
<QueryList>
  <Query Id='0'>
    <Select Path='evvofenaudio-en54-fault-log/Operational'>
        *[System[TimeCreated[timediff(@SystemTime) &lt;= {0}] and (EventID={1} or EventID={2})]]
    </Select>
  </Query>
</QueryList>",
             "{0}" // This range is left open for interpolation of the number of ms to search...
             , FaultLogEventSource.FaultOccurredEventId
             , FaultLogEventSource.FaultClearedEventId
        );

        public Stream GetFaults(int minutes, bool compress)
        {
            var faultLog = new Dictionary<Guid, Fault>(100);

            long timestampMS = minutes*60L*1000;
            using (
                var eventEnumerator = new EventEnumerator<Fault.Event>(string.Format(queryStringFormat, timestampMS),
                    new Fault.Event.Builder()))
            {
                Fault.Event eventRecord = null;
                Fault fault = null;
                while (eventEnumerator.MoveNext())
                {
                    eventRecord = eventEnumerator.Current;
                    switch (eventRecord.EventTypeId)
                    {
                        case FaultLogEventSource.FaultOccurredEventId:
                            fault = new Fault(eventRecord) {OccurredTime = eventRecord.EventCreationTime};
                            // Add throws ArgumentException if the id is already present, so each
                            // fault id must occur at most once within the window.
                            faultLog.Add(fault.FaultId, fault);
                            break;

                        case FaultLogEventSource.FaultClearedEventId:
                            if (!faultLog.TryGetValue(eventRecord.FaultId, out fault))
                            {
                                // A clear whose occurrence lies outside the window yields a fault
                                // whose OccurredTime is null.
                                fault = new Fault(eventRecord);
                                faultLog.Add(fault.FaultId, fault);
                            }

                            fault.ClearedTime = eventRecord.EventCreationTime;
                            break;
                    }
                }
            }
            return new JsonStreamResponse<Fault>(faultLog.Values, compress);
        }
    }
}
