using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using Evvofen.Logging.Etw;

namespace Evvofen.Logging.Service
{
    // Simple class to read all Zone and Alarm Events
    public class ZoneAndAlarmLogProvider
    {
        /// <summary>
        /// Only event id 2 is read from the zone log. The "{0}" argument keeps the placeholder for
        /// the window.
        /// </summary>
        private readonly string zonesQueryStringFormat = string.Format(@"
<QueryList>
  <Query Id='0'>
    <Select Path='evvofenaudio-en54-zone-log/Operational'>
        *[System[TimeCreated[timediff(@SystemTime) &lt;= {0}] and (EventID={1})]]
    </Select>
  </Query>
</QueryList>",
             "{0}"                              // This range is left open for interpolation of the number of ms to search...
             , ZoneActivityLogEventSource.ZoneBulkStateChangedEventId // Set type of event to query
        );

        /// <summary>
        /// Only event id 3 is read from the controller log.
        /// </summary>
        private readonly string alarmsQueryStringFormat = string.Format(@"
<QueryList>
  <Query Id='0'>
    <Select Path='evvofenaudio-en54-controller/Operational'>
        *[System[TimeCreated[timediff(@SystemTime) &lt;= {0}] and (EventID={1})]]
    </Select>
  </Query>
</QueryList>",
             "{0}"                              // This range is left open for interpolation of the number of ms to search...
             , ControllerEventSource.AlarmStateChangedEventId // Alarm state type of event to query
        );

        /// <summary>
        /// Returns zone changes in the order they were read, without grouping.
        /// </summary>
        public Stream GetZones(int minutes, bool compress)
        {
            var zoneList = new List<ZoneEvent>(100);
            // Widened to long. For example, 60 minutes gives 3,600,000 ms.
            long timestampMS = minutes * 60L * 1000;
            using (var eventEnumerator = new EventEnumerator<ZoneEvent>(string.Format(zonesQueryStringFormat, timestampMS), new EventEnumerator<ZoneEvent>.EventBuilder(ZoneEvent.Builder)))
            {
                while (eventEnumerator.MoveNext()) { zoneList.Add(eventEnumerator.Current); }
            }
            return new JsonStreamResponse<ZoneEvent>(zoneList, compress);
        }

        /// <summary>
        /// Groups alarm records by AlarmId. Each "Active" state opens an activation, and each
        /// "Inactive" state closes the latest one.
        /// </summary>
        public Stream GetAlarms(int minutes, bool compress)
        {
            var alarms = new Dictionary<Guid, Alarm>();

            long timestampMS = minutes * 60L * 1000;
            using (var eventEnumerator = new EventEnumerator<Alarm.Event>(string.Format(alarmsQueryStringFormat, timestampMS), new Alarm.Event.Builder()))
            {
                Alarm alarm = null;
                Alarm.Event alarmEvent = null;
                while (eventEnumerator.MoveNext())
                {
                    // The builder reuses one Event, so its values are copied into Alarm objects
                    // and nothing keeps the reference.
                    alarmEvent = eventEnumerator.Current;

                    // Pull from dictionary or add
                    if (!alarms.TryGetValue(alarmEvent.AlarmId, out alarm))
                    {
                        // The description and record id come from the first record seen for the
                        // alarm in the window.
                        alarm = new Alarm(alarmEvent);
                        alarms.Add(alarmEvent.AlarmId, alarm);
                    }

                    // Now look at State
                    Alarm.Activation currentActivation = null;
                    switch (alarmEvent.State)
                    {
                        case "Inactive":
                            // Closes the last activation even if it is already stopped, so
                            // repeated Inactive records overwrite StopTime.
                            currentActivation = alarm.ActivationCollection.LastOrDefault();
                            if (currentActivation == null)
                            {
                                // startup has just started so we never saw the activation
                                currentActivation = new Alarm.Activation();
                                alarm.ActivationCollection.Add(currentActivation);
                            }

                            currentActivation.StopTime = alarmEvent.EventCreationTime;
                            currentActivation.PlayInstanceId = alarmEvent.PlayInstanceId;
                            break;

                        // State matching is ordinal and case-sensitive.
                        case "Active":
                            currentActivation = new Alarm.Activation(alarmEvent.PlayInstanceId, alarmEvent.EventCreationTime);
                            alarm.ActivationCollection.Add(currentActivation);
                            break;
                            
                        // all other cases we can ignore, they are just old alarms that were dismissed or have suppressed state information (ie "active past expriation", "silenced", etc.)
                    }
                }
            }

            // only send the records which contain activations, or the whole array is pointless
            return new JsonStreamResponse<Alarm>(from a in alarms.Values where a.ActivationCollection != null && a.ActivationCollection.Count > 0 select a, compress);
        }
    }
}
