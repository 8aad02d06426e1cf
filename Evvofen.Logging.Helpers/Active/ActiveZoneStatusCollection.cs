/*
 * Keeps the live zone status list by refetching it whole through the full query on each
 * auto-update tick. BuildQuery points that query at the host's /acs/zones address.
 */
using System;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Active
{
	public class ActiveZoneStatusCollection : ObservableLog<ActiveZoneStatus>
	{
		public const string ADDRESS_FORMAT = @"http://{0}/acs/zones";

		public ActiveZoneStatusCollection(WebQuery<ActiveZoneStatus> fullQuery) : base(fullQuery) { }

		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshFullAsync();
		}

		public static WebQuery<ActiveZoneStatus> BuildQuery(string logSource)
		{
			return new ActiveZoneStatusWebQuery(new Uri(string.Format(ADDRESS_FORMAT, logSource)));
		}
	}
}
