/*
 * Loads the application settings from the executable's configuration into a DataModel and tracks
 * whether they have been edited. Save writes only the controller address and starting page back to
 * the configuration file and raises DataChanged. Edits are detected through the model's
 * PropertyChanged event, which is hooked only after loading so that loading itself does not count
 * as an edit.
 */
using System;
using System.Configuration;
using System.Globalization;

namespace Evvofen.Logging.Helpers
{
	public class DataViewModel
	{
		#region Constants

		/// <summary>
		/// These constants are appSettings key names, not values.
		/// </summary>
		private const string LogSource = "logSource";
		private const string StartingActivity = "startingActivity";
		private const string InitialFetchSize = "initialFetchSize";
		private const string PeriodicFetchSize = "periodicFetchSize";
		private const string PeriodicFetchFrequency = "periodicFetchFrequency";
		private const string UseCompression = "useCompression";
		private const string CurrentLogPeriodicFetchFrequency = "currentLogFetchFrequency";

		#endregion

		private bool dataChanged;


		public static DataViewModel Current { get; set; }

		public EventHandler DataChanged;

		public DataModel Data { get; set; }

		public DataViewModel()
		{
			// A missing key makes the indexer return no element, so reading .Value fails. A
			// non-numeric size or a non-boolean compression flag makes the parse throw.
			var settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
			var data = new DataModel();
			data.ControllerAddress = settings[LogSource].Value;
			data.ArchivedLogsInitialFetchMinutes = int.Parse(settings[InitialFetchSize].Value);
			data.ArchivedLogsPartialFetchhMinutes = int.Parse(settings[PeriodicFetchSize].Value);
			data.ArchivedLogsUserCompression = bool.Parse(settings[UseCompression].Value);
			// Both frequencies are read as minutes in the invariant culture, so "1.5" means 90
			// seconds whatever the machine's locale.
			data.ArchivedLogFetchFrequency = TimeSpan.FromMinutes(double.Parse(ConfigurationManager.AppSettings[PeriodicFetchFrequency], NumberFormatInfo.InvariantInfo));
			data.CurrentLogFetchFrequency = TimeSpan.FromMinutes(double.Parse(ConfigurationManager.AppSettings[CurrentLogPeriodicFetchFrequency], NumberFormatInfo.InvariantInfo));

			ActivityPage page = ActivityPage.CurrentFaults;
			Enum.TryParse(settings[StartingActivity].Value, out page);
			data.StartingPage = page;
			// Initialize runs last because the setters above raise PropertyChanged. Hooking the
			// handler earlier would mark freshly loaded data as changed.
			Initialize(data);
		}

		/// <summary>
		/// Returns true in both cases. With no edits, nothing is written and DataChanged is not
		/// raised.
		/// </summary>
		public bool Save()
		{
			if (!dataChanged)
				return true;

			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			config.AppSettings.Settings[LogSource].Value = Data.ControllerAddress;
			// The page is stored as its number, for example "2", and Enum.TryParse accepts a
			// numeric string when the value is loaded.
			config.AppSettings.Settings[StartingActivity].Value = ((int)Data.StartingPage).ToString();
			config.Save();
			// The flag is cleared before DataChanged is raised, so a handler that reads the state
			// sees it as saved.
			dataChanged = false;
			OnDataChanged(EventArgs.Empty);
			return true;
		}

		protected void OnDataChanged(EventArgs e)
		{
			if (DataChanged != null)
				DataChanged(this, e);
		}

		private void Initialize(DataModel data)
		{
			Data = data;
			// Only ControllerAddress and StartingPage raise PropertyChanged, so only they set the
			// flag, and those are the two values Save writes.
			Data.PropertyChanged += (o, e) =>
			{
				dataChanged = true;
			};
		}

	}
}
