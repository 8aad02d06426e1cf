/*
 * Keeps a sorted, observable list of alarm activations fetched from a controller's alarm log. Rows
 * are ordered by AlarmId, then PlayInstanceId. Each auto-update tick runs a partial refresh, and a
 * refetched row updates the stored row's stop time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Archive
{
    public class ArchivedAlarms : ObservableLog<Alarm2>
    {
        private System.Collections.Generic.Comparer<Alarm2> comparer;
        private const string COMPRESSION_TAG = "&compression=gzip";
        private const string ADDRESS_FORMAT = "http://{0}/log/alarms?minutes={1}{2}";

        public ArchivedAlarms(Alarm2CustomQuery fullQuery, Alarm2CustomQuery partialQuery)
			: base (fullQuery, partialQuery)
		{
		    // This ordering lets the binary search find an activation that is already stored: rows
		    // with equal AlarmId are ordered by PlayInstanceId, and a row matches only if both ids
		    // are equal.
		    comparer = Comparer<Alarm2>.Create(
                (a, b) =>
                {
                    int ret = a.AlarmId.CompareTo(b.AlarmId);
                    if (ret == 0)
                    {
                        ret = a.PlayInstanceId.CompareTo(b.PlayInstanceId);
                    }

                    return ret;
                });
        }

		protected override Comparer<Alarm2> Comparer
		{
			get { return this.comparer; }
		}

        protected override void Merge(Alarm2 current, Alarm2 @new)
        {
            // Only the stop time is taken from the refetched row, so a stored activation keeps its
            // first start time and description but gains a stop time once one is reported.
            current.StoppedTime = @new.StoppedTime;
        }

        protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshPartialAsync();
		}

		public static Alarm2CustomQuery BuildQuery(string logSource, int fetchMinutes, bool useCompression)
		{
            return new Alarm2CustomQuery(new Uri(string.Format(ADDRESS_FORMAT, logSource, fetchMinutes, useCompression ? COMPRESSION_TAG : string.Empty)), useCompression);
		}
	}

    public class Alarm2
    {
        public System.Guid AlarmId { get; set; }
        public System.Guid PlayInstanceId { get; set; }
        public string Description { get; set; }
        public DateTime? StartedTime { get; set; }
        public DateTime? StoppedTime { get; set; }
    }
}
