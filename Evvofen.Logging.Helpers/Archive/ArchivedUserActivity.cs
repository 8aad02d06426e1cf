/*
 * Keeps user activity events from a controller's user activity log in an observable list sorted by
 * event record id. Auto-update ticks run a partial refresh, which adds events with new ids. Events
 * whose id is already stored are ignored.
 */
using Evvofen.Logging.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Archive
{
    public class ArchivedUserActivity : ObservableLog<UserActivityEvent>
    {
        private const string CompressionTag = "&compression=gzip";
        private const string AddressFormat = "http://{0}/log/userActivity?minutes={1}{2}";
        private System.Collections.Generic.Comparer<UserActivityEvent> comparer;

        public ArchivedUserActivity(LogWebQuery<UserActivityEvent> fullQuery, LogWebQuery<UserActivityEvent> partialQuery)
			: base (fullQuery, partialQuery)
		{
            // Two events with the same EventRecordId are treated as the same event, so a repeated
            // fetch cannot add a duplicate.
            comparer = Comparer<UserActivityEvent>.Create((a, b) => a.EventRecordId.CompareTo(b.EventRecordId));
        }

		protected override Comparer<UserActivityEvent> Comparer
		{
			get { return this.comparer; }
		}

		protected override void Merge(UserActivityEvent current, UserActivityEvent @new)
		{
			// Stored events are never updated from a refetch.
			return;
		}

		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshPartialAsync();
		}

		public static LogWebQuery<UserActivityEvent> BuildQuery(string logSource, int fetchMinutes, bool useCompression)
		{
			return new LogWebQuery<UserActivityEvent>(new Uri(string.Format(AddressFormat, logSource, fetchMinutes, useCompression ? CompressionTag : string.Empty)), useCompression);
		}
	}
}
