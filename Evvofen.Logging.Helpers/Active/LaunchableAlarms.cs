/*
 * Keeps the list of launchable alarms and refetches it whole on every auto-update tick. Its query
 * class, built by BuildQuery for the host's /acs/alarms address, deserializes the response as one
 * object and returns its Alarms list as the item array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Active
{
	public class LaunchableAlarms : ObservableLog<LaunchableAlarm>
	{
		public const string ADDRESS_FORMAT = @"http://{0}/acs/alarms";

		public LaunchableAlarms(WebQuery<LaunchableAlarm> fullQuery) : base(fullQuery) { }

		protected override async Task AutoUpdateTimerTicked()
		{
			await RefreshFullAsync();
		}

		public static WebQuery<LaunchableAlarm> BuildQuery(string logSource)
		{
			return new LaunchableAlarmWebQuery(new Uri(string.Format(ADDRESS_FORMAT, logSource)));
		}
	}

	public class LaunchableAlarmWebQuery : WebQuery<LaunchableAlarm>
	{
		public LaunchableAlarmWebQuery(Uri logAddress) : base(logAddress) { }

		/// <summary>
		/// Unwraps the Alarms property; the response is not a bare array.
		/// </summary>
		protected override LaunchableAlarm[] Deserialize(string fetchedResponse)
		{
			return Deserialize<LaunchableAlarmCollectionWrapper>(fetchedResponse).Alarms.ToArray();
		}

		private class LaunchableAlarmCollectionWrapper
		{
			public List<LaunchableAlarm> Alarms { get; set; }
		}
	}
}
