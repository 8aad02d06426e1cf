/*
 * Builds one shared settings object, then a set of live and archived log collections whose queries
 * all target the controller address held in that settings object. The constructor stores that
 * address and subscribes to the settings' DataChanged event. When the event fires with a different
 * address, DataChanged swaps new queries into each collection through Reset. The collections keep
 * their objects and update frequencies. The stored address is the only state compared between
 * calls.
 */
using Evvofen.Logging.Helpers.Active;
using Evvofen.Logging.Helpers.Archive;
using System;

namespace Evvofen.Logging.Helpers
{
	/// <summary>
	/// Root view model: builds the settings model and every live and archived log collection for
	/// the configured controller.
	/// </summary>
	public class ViewModel
	{
		/// <summary>
		/// Static slot for callers to share an instance; neither the constructor nor DataChanged
		/// assigns it.
		/// </summary>
		public static ViewModel Current { get; set; }

	    /// <summary>
	    /// Address the current queries were built for; DataChanged compares the settings' address
	    /// against it to decide whether to rebuild.
	    /// </summary>
	    private string CurrentControllerAddress;

		/// <summary>
		/// Reads the static DataViewModel.Current on each access rather than a captured instance,
		/// while the DataChanged subscription stays on the instance created in the constructor.
		/// </summary>
		public DataViewModel DataViewModel
		{
			get
			{
				return DataViewModel.Current;
			}
		}

		#region Active Sytem Models

		public CurrentFaults ActiveFaults { get; private set; }
		public LaunchableAlarms ActiveLaunchableAlarms { get; private set; }
		public ActiveZoneStatusCollection ActiveZoneStatus { get; private set; }

		#endregion

		#region Forensic Logs Models

		public ArchivedFaults ArchivedFaults { get; private set; }
		public ArchivedAnnouncementsViewModel ArchivedAnnouncementsViewModel { get; private set; }
	    public ArchivedAlarms ArchivedAlarms { get; private set; }
		public ArchivedZones ArchivedZones { get; private set; }
		public ArchivedDataChangesViewModel ArchivedDataChangesViewModel { get; private set; }
		public ArchivedUserActivity ArchivedUserActivity { get; private set; }

		#endregion Forensic Logs Models

		public ViewModel()
		{
			// The settings model must exist before any collection is built, since all queries are
			// built from its values.
			DataViewModel.Current = new DataViewModel();
			DataViewModel.Current.DataChanged += DataChanged;
			// Captured once here so later DataChanged calls can tell a real address change from an
			// unrelated settings change.
			CurrentControllerAddress = DataViewModel.Current.Data.ControllerAddress;
			// Live logs use the current-log frequency; archived logs below use the archived-log
			// frequency.
			ActiveFaults = new CurrentFaults(CurrentFaults.BuildQuery(CurrentControllerAddress)) { AutoUpdateFrequency = this.DataViewModel.Data.CurrentLogFetchFrequency};
		    // The object initializer runs after the base constructor's 10-second default, so the
		    // configured frequency replaces it while the timer is still off.
		    ActiveLaunchableAlarms = new LaunchableAlarms(LaunchableAlarms.BuildQuery(CurrentControllerAddress)) { AutoUpdateFrequency = this.DataViewModel.Data.CurrentLogFetchFrequency };
		    ActiveZoneStatus = new ActiveZoneStatusCollection(ActiveZoneStatusCollection.BuildQuery(CurrentControllerAddress)) { AutoUpdateFrequency = this.DataViewModel.Data.CurrentLogFetchFrequency };

			// Both sizes are minute windows: the initial one goes into each full query and the
			// periodic one into each partial query, e.g. 60 and 5 give a one-hour first load
			// topped up by five-minute fetches.
			int initialFetchSize = this.DataViewModel.Data.ArchivedLogsInitialFetchMinutes;
			int periodicFetchSize = this.DataViewModel.Data.ArchivedLogsPartialFetchhMinutes;
			bool useCompression = this.DataViewModel.Data.ArchivedLogsUserCompression;
			TimeSpan autoFetchFrequency = this.DataViewModel.Data.ArchivedLogFetchFrequency;

			// Each archived log gets an initial query for the longer window and a partial query
			// for the shorter periodic window.
			ArchivedFaults = new ArchivedFaults(ArchivedFaults.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedFaults.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression)) { AutoUpdateFrequency = autoFetchFrequency };
			// Receives the raw settings instead of prebuilt queries, so it builds its own; the
			// data-changes view model below works the same way.
			ArchivedAnnouncementsViewModel = new ArchivedAnnouncementsViewModel(CurrentControllerAddress, initialFetchSize, periodicFetchSize, useCompression, autoFetchFrequency);		
			ArchivedAlarms = new ArchivedAlarms(ArchivedAlarms.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedAlarms.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression)) { AutoUpdateFrequency = autoFetchFrequency };
			ArchivedZones = new ArchivedZones(ArchivedZones.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedZones.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression)) { AutoUpdateFrequency = autoFetchFrequency };
		    ArchivedDataChangesViewModel = new ArchivedDataChangesViewModel(CurrentControllerAddress, initialFetchSize, periodicFetchSize, useCompression, autoFetchFrequency);
		    ArchivedUserActivity = new ArchivedUserActivity(ArchivedUserActivity.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedUserActivity.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression)) { AutoUpdateFrequency = autoFetchFrequency };
        }

		/// <summary>
		/// Only an address change rebuilds the queries; a starting-page change alone does nothing
		/// here.
		/// </summary>
		private void DataChanged(object sender, EventArgs e)
		{
			// An unchanged address returns early, so existing items and queries stay untouched.
			if (DataViewModel.Current.Data.ControllerAddress == CurrentControllerAddress)
				return;

			// Updated before the resets so every rebuilt query and the next comparison use the new
			// address.
			CurrentControllerAddress = DataViewModel.Current.Data.ControllerAddress;
			// Reset clears items but keeps AutoUpdate and its timer, so polling continues against
			// the new address.
			ActiveFaults.Reset(CurrentFaults.BuildQuery(CurrentControllerAddress));
		    ActiveLaunchableAlarms.Reset(LaunchableAlarms.BuildQuery(CurrentControllerAddress));
		    ActiveZoneStatus.Reset(ActiveZoneStatusCollection.BuildQuery(CurrentControllerAddress));
			// Fetch sizes and compression are read again, but the fetch frequencies are not, so
			// each collection keeps the interval set at construction.
			int initialFetchSize = this.DataViewModel.Data.ArchivedLogsInitialFetchMinutes;
			int periodicFetchSize = this.DataViewModel.Data.ArchivedLogsPartialFetchhMinutes;
			bool useCompression = this.DataViewModel.Data.ArchivedLogsUserCompression;
			ArchivedFaults.Reset(ArchivedFaults.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedFaults.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression));
			// Takes the settings values and rebuilds its queries itself, unlike the collections
			// around it, which get prebuilt queries.
			ArchivedAnnouncementsViewModel.Reset(CurrentControllerAddress, initialFetchSize, periodicFetchSize, useCompression);		
			ArchivedAlarms.Reset(ArchivedAlarms.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedAlarms.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression));
			ArchivedZones.Reset(ArchivedZones.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedZones.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression));
			// Reset goes through the inner collection with queries built here, unlike
			// announcements, whose view model receives only the settings values.
			ArchivedDataChangesViewModel.ArchivedDataChanges.Reset(ArchivedDataChanges.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedDataChanges.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression));
			ArchivedUserActivity.Reset(ArchivedUserActivity.BuildQuery(CurrentControllerAddress, initialFetchSize, useCompression), ArchivedUserActivity.BuildQuery(CurrentControllerAddress, periodicFetchSize, useCompression));	   
        }
	}
}
