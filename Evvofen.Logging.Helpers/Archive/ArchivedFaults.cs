/*
 * Keeps the archive of faults from a given number of past minutes, with a full and a partial
 * query; each timer tick runs the partial one. Faults are ordered by FaultId, and merging copies
 * only ClearedTime from the newer copy onto the existing one.
 */
using Evvofen.Logging.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Archive
{
	public class ArchivedFaults : ObservableLog<Fault>
	{
		private Comparer<Fault> faultComparer;
		private const string COMPRESSION_TAG = @"&compression=gzip";
		private const string ADDRESS_FORMAT = @"http://{0}/log/faults?minutes={1}{2}";
		protected override Comparer<Fault> Comparer { get { return faultComparer; } }
		public ArchivedFaults(WebQuery<Fault> fullQuery, WebQuery<Fault> partialQuery) : base(fullQuery, partialQuery)
		{
			faultComparer = Comparer<Fault>.Create((a, b) => a.FaultId.CompareTo(b.FaultId));
		}
		protected override void Merge(Fault current, Fault @new)
		{
			current.ClearedTime = @new.ClearedTime;
		}
		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshPartialAsync();
		}
		public static WebQuery<Fault> BuildQuery(string logSource, int fetchMinutes, bool useCompression)
		{
			// Uses the generic LogWebQuery directly, with no custom deserializing.
			return new LogWebQuery<Fault>(new Uri(string.Format(ADDRESS_FORMAT, logSource, fetchMinutes, useCompression ? COMPRESSION_TAG : string.Empty)), useCompression);
		}
	}
}
