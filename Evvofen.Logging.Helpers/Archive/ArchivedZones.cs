/*
 * Keeps the archive of zone events from a given number of past minutes, with a full and a partial
 * query; each timer tick runs the partial one. Events are ordered by EventRecordId.
 */
using Evvofen.Logging.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Archive
{
	public class ArchivedZones : ObservableLog<ZoneEvent>
	{
		private Comparer<ZoneEvent> comparer;

		private const string COMPRESSION_TAG = @"&compression=gzip";
		private const string ADDRESS_FORMAT = @"http://{0}/log/zones?minutes={1}{2}";

		public ArchivedZones(LogWebQuery<ZoneEvent> fullQuery, LogWebQuery<ZoneEvent> partialQuery) : base(fullQuery, partialQuery)
		{
			comparer = Comparer<ZoneEvent>.Create((a, b) => a.EventRecordId.CompareTo(b.EventRecordId));
		}

		protected override Comparer<ZoneEvent> Comparer { get { return comparer; } }

		/// <summary>
		/// Leaves current untouched, so a newer copy of an event changes nothing already held.
		/// </summary>
		protected override void Merge(ZoneEvent current, ZoneEvent @new)
		{
		}
		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshPartialAsync();
		}

		/// <summary>
		/// Returns LogWebQuery rather than WebQuery to match the constructor's parameter types.
		/// </summary>
		public static LogWebQuery<ZoneEvent> BuildQuery(string logSource, int fetchMinutes, bool useCompression)
		{
			return new LogWebQuery<ZoneEvent>(new Uri(string.Format(ADDRESS_FORMAT, logSource, fetchMinutes, useCompression ? COMPRESSION_TAG : string.Empty)), useCompression);
		}
	}
}
