/*
 * Turns a fetched response into the zone array by deserializing it as a wrapper object and copying
 * its Zones list into an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvofen.Logging.Helpers.Active
{
	public class ActiveZoneStatusWebQuery : WebQuery<ActiveZoneStatus>
	{
		public ActiveZoneStatusWebQuery(Uri logAddress) : base(logAddress) { }

		protected override ActiveZoneStatus[] Deserialize(string fetchedResponse)
		{
			return Deserialize<CollectionWrapper>(fetchedResponse).Zones.ToArray();
		}

		/// <summary>
		/// Shape of the response: one object whose Zones property carries the list.
		/// </summary>
		private class CollectionWrapper
		{
			public List<ActiveZoneStatus> Zones { get; set; }
		}
	}
}
