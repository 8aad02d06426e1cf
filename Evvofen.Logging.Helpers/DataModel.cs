/*
 * Holds the application's settings: the controller address, the starting page, the archive fetch
 * windows, compression and the fetch frequencies. ControllerAddress and StartingPage raise
 * PropertyChanged, and ControllerAddress is checked through IDataErrorInfo. The other properties
 * raise no notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evvofen.Logging.Helpers
{
    public class DataModel :  INotifyPropertyChanged, IDataErrorInfo
    {
        private string controllerAddress;
        private ActivityPage startingPage;

        public string ControllerAddress
        {
            get { return controllerAddress; }
            // The event is raised on every assignment, even when the value is unchanged, so
            // assigning the same address still marks DataViewModel's data as changed.
            set
            {
                controllerAddress = value;
                OnPropertyChanged("ControllerAddress");
            }
        }

        public ActivityPage StartingPage
        {
            get { return startingPage; }
            set
            {
                startingPage = value;
                OnPropertyChanged("StartingPage");
            }
        }

        /// <summary>
        /// Minutes for the first fetch of archived logs
        /// </summary>
        public int ArchivedLogsInitialFetchMinutes { get; set; }

        /// <summary>
        /// Minutes for each fetch of archived logs
        /// </summary>
        public int ArchivedLogsPartialFetchhMinutes { get; set; }

        /// <summary>
        /// Indicates whether to use compression when fetching archived logs
        /// </summary>
        public bool ArchivedLogsUserCompression { get; set; }

        /// <summary>
        /// This and the other auto-properties raise no PropertyChanged, so changing them does not
        /// mark the data as changed.
        /// </summary>
        public TimeSpan ArchivedLogFetchFrequency { get; set; }

        public TimeSpan CurrentLogFetchFrequency { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returning null reports no object-level error. Validation happens only per property in
        /// the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        /// <summary>
        /// A binding asks for each property by name. Every name except ControllerAddress returns
        /// null, which means it is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "ControllerAddress")
                {
                    // Null, empty and whitespace-only text such as "  " all count as missing and
                    // return the message.
                    if (!string.IsNullOrWhiteSpace(controllerAddress))
                        return null;

                    return "Controller address is required";
                }

                return null;
            }
        }
    }
}
