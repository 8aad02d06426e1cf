/*
 * Keeps the list of active faults and refetches it whole on every auto-update tick. Its query
 * class, built by BuildQuery for the host's /acs/faults address, unpacks a response object whose
 * Faults list becomes the item array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Active
{
	public class CurrentFaults : ObservableLog<CurrentFault>
	{
		private const string ADDRESS_FORMAT = @"http://{0}/acs/faults";

		public CurrentFaults(WebQuery<CurrentFault> fullQuery) : base(fullQuery) { }

		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshFullAsync();
		}

		public static WebQuery<CurrentFault> BuildQuery(string logSource)
		{
			return new CurrentFaultsWebQuery(new Uri(string.Format(ADDRESS_FORMAT, logSource)));
		}
	}

	public class CurrentFaultsWebQuery : WebQuery<CurrentFault>
	{
		public CurrentFaultsWebQuery(Uri logAddress) : base(logAddress) { }

		protected override CurrentFault[] Deserialize(string fetchedResponse)
		{
			return Deserialize<FaultCollectionWrapper>(fetchedResponse).Faults.ToArray();
		}

		private class FaultCollectionWrapper
		{
			public List<CurrentFault> Faults { get; set; }
		}
	}
}
