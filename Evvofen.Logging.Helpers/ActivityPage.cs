namespace Evvofen.Logging.Helpers
{
	/// <summary>
	/// Pages for live/archived faults, alarms, announcements, zone status and data change logs
	/// </summary>
	public enum ActivityPage
	{
		/// <summary>
		/// Live pages come first, then the archived pages.
		/// </summary>
		CurrentFaults,
		CurrentAlarms,
		CurrentZoneStatus,
		ArchivedFaults,
		ArchivedAlarms,
		ArchivedAnnouncements,
		ArchivedZoneStatus,
		ArchivedDataChanges,
	}
}
