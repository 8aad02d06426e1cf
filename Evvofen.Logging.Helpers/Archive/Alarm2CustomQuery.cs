/*
 * Fetched alarm records are expanded into one Alarm2 per activation. Each row copies the alarm's
 * id and description and the activation's play instance id and start and stop times, so the flat
 * rows can be sorted and merged by ArchivedAlarms.
 */
using Evvofen.Logging.Service;
using System;
using System.Linq;

namespace Evvofen.Logging.Helpers.Archive
{
    public class Alarm2CustomQuery : LogWebQuery<Alarm2>
    {
        public Alarm2CustomQuery(Uri logAddress) : this(logAddress, false) { }
        public Alarm2CustomQuery(Uri logAddress, bool compressedLog) : base(logAddress, compressedLog) { }

        protected override Alarm2[] Deserialize(string fetchedResponse)
        {
            // An alarm with an empty activation collection yields no rows, and one alarm with
            // three activations yields three rows that share its AlarmId.
            return this.Deserialize<Alarm[]>(fetchedResponse).SelectMany(
                a => a.ActivationCollection,
                (a, act) => new Alarm2()
                {
                    AlarmId = a.AlarmId,
                    PlayInstanceId = act.PlayInstanceId,
                    Description = a.Description,
                    StartedTime = act.StartTime,
                    StoppedTime = act.StopTime
                }
            ).ToArray();
        }
    }
}
