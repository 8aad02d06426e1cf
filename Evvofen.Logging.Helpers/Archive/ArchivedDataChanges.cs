/*
 * Holds the configuration changesets fetched from a controller's configuration log in an
 * observable collection. A view model wraps that collection and the changeset the user has
 * selected. Auto-update ticks run a partial refresh, which inserts new changesets and leaves
 * stored ones untouched.
 */
using Evvofen.Logging.Service;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Evvofen.Logging.Helpers.Archive
{
    /// <summary>
    /// There is no Comparer or Merge override, so items are ordered with
    /// Comparer&lt;ConfigurationChangeset&gt;.Default. When a refetched changeset matches a stored
    /// one, the stored one is kept as it is.
    /// </summary>
    public class ArchivedDataChanges : ObservableLog<ConfigurationChangeset>
    {
        private const string CompressionTag = "&compression=gzip";
        private const string AddressFormat = "http://{0}/log/configuration?minutes={1}{2}";

        public ArchivedDataChanges(WebQuery<ConfigurationChangeset> fullQuery, WebQuery<ConfigurationChangeset> partialQuery) : base(fullQuery, partialQuery) { }

        /// <summary>
        /// Each timer tick fetches only the shorter periodic window rather than the full history.
        /// </summary>
        protected override async Task AutoUpdateTimerTicked()
        {
            await RefreshPartialAsync();
        }

        public static WebQuery<ConfigurationChangeset> BuildQuery(string logSource, int fetchMinutes, bool useCompression)
        {
            return new LogWebQuery<ConfigurationChangeset>(new Uri(string.Format(AddressFormat, logSource, fetchMinutes, useCompression ? CompressionTag : string.Empty)), useCompression);
        }
    }

    /// <summary>
    /// Gives a view a changeset collection and a selected changeset. The collection is built once,
    /// when the view model is constructed.
    /// </summary>
    public class ArchivedDataChangesViewModel : INotifyPropertyChanged
    {
        private readonly int initialFetchSize;
        private readonly int periodicFetchSize;
        private readonly string sourceIPAddress;
        private readonly bool compress;
        private readonly TimeSpan autoUpdateFetchFrequency;

        private ConfigurationChangeset selected;

        public ArchivedDataChanges ArchivedDataChanges { get; private set; }

        public ConfigurationChangeset Selected
        {
            get { return selected; }
            set
            {
                // This is a reference comparison, so change notification fires only when a
                // different instance is assigned.
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged();
                }
            }
        }

        public ArchivedDataChangesViewModel(string sourceIPAddress, int initialFetchSize, int periodicFetchSize, bool compress, TimeSpan autoUpdateFetchFrequency)
        {
            this.sourceIPAddress = sourceIPAddress;
            this.initialFetchSize = initialFetchSize;
            this.periodicFetchSize = periodicFetchSize;
            this.compress = compress;
            this.autoUpdateFetchFrequency = autoUpdateFetchFrequency;

            // The base constructor first sets a 10-second frequency, then the initializer replaces
            // it with autoUpdateFetchFrequency. The first query covers initialFetchSize minutes
            // and the second covers periodicFetchSize minutes.
            this.ArchivedDataChanges = new ArchivedDataChanges(
                Archive.ArchivedDataChanges.BuildQuery(sourceIPAddress, initialFetchSize, compress), ArchivedDataChanges.BuildQuery(sourceIPAddress, periodicFetchSize, compress)) { AutoUpdateFrequency = autoUpdateFetchFrequency};
        }
        /// <summary>
        /// CallerMemberName supplies "Selected" when this is called from that setter.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
