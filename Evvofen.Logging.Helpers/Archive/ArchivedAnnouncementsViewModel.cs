/*
 * Exposes an archived announcements collection and the announcement currently selected in it for
 * data binding. The constructor builds the collection from two queries against the same source,
 * one sized for the first fetch and one for periodic fetches. Reset rebuilds both queries on the
 * existing collection.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evvofen.Logging.Helpers.Archive
{
    public class ArchivedAnnouncementsViewModel : INotifyPropertyChanged
    {
        private Announcement2 selected;

        public ArchivedAnnouncements ArchivedAnnouncements { get; private set; }

        public Announcement2 Selected
        {
            get { return selected; }
            set
            {
                // This is a reference comparison, so assigning the same instance again raises no
                // event.
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged();
                }
            }
        }

        public ArchivedAnnouncementsViewModel(string sourceIPAddress, int initialFetchSize, int periodicFetchSize, bool compress, TimeSpan autoUpdateFetchFrequency)
        {
            // The first query uses initialFetchSize and the second uses periodicFetchSize. The
            // auto-update frequency is applied through the object initializer.
            this.ArchivedAnnouncements = new ArchivedAnnouncements(Archive.ArchivedAnnouncements.BuildQuery(sourceIPAddress, initialFetchSize, compress), ArchivedAnnouncements.BuildQuery(sourceIPAddress, periodicFetchSize, compress)){AutoUpdateFrequency = autoUpdateFetchFrequency};
        }

        public void Reset(string sourceIPAddress, int initialFetchSize, int periodicFetchSize, bool compress)
        {
            // No frequency is passed here, so the frequency given to the constructor is left as it
            // is.
            this.ArchivedAnnouncements.Reset(Archive.ArchivedAnnouncements.BuildQuery(sourceIPAddress, initialFetchSize, compress), ArchivedAnnouncements.BuildQuery(sourceIPAddress, periodicFetchSize, compress));
        }

        /// <summary>
        /// CallerMemberName fills in the name, so the Selected setter reports "Selected". Copying
        /// the handler to a local first avoids a null call if the last subscriber leaves between
        /// the check and the call.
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
