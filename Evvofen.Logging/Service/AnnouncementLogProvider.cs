/*
 * Rebuilds announcement histories from the announcement event log for a recent time window and
 * returns them as a JSON stream. GetAnnouncements reads scheduled, removed, routed and route-ended
 * events through an EventEnumerator. It creates an Announcement for each scheduled event and
 * passes every other event to ProcessActivation, which updates the matching Announcement in a
 * dictionary keyed by announcement id. Events are handled in the order the reader returns them, so
 * a route-ended event closes the most recent activation of its announcement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using Evvofen.Logging.Etw;

namespace Evvofen.Logging.Service
{
    class AnnouncementLogProvider
    {
        /// <summary>
        /// Formatting at construction fills in the event ids and writes the literal {0} back as the
        /// first argument, leaving a placeholder for the window in milliseconds. &amp;lt;= is the
        /// XML escape for &lt;=, so only events no older than the window match.
        /// </summary>
        private readonly string queryStringFormat = string.Format(@"
<QueryList>
  <Query Id='0'>
    <Select Path='evvofenaudio-en54-announcement-log/Operational'>
        *[System[TimeCreated[timediff(@SystemTime) &lt;= {0}] and
(EventID={1} or EventID={2} or EventID={3} or EventID={4})]]
    </Select>
  </Query>
</QueryList>",
             "{0}" // This range is left open for interpolation of the number of ms to search...
             , AnnouncementLogEventSource.AnnouncementScheduledEventId   // Started Event
             , AnnouncementLogEventSource.AnnouncementRemovedEventId     // Remove Requested Event
             , AnnouncementLogEventSource.AnnouncementRoutedEventId      // Activated Event
             , AnnouncementLogEventSource.AnnouncementRouteEndedEventId  // Deactivated Event
        );

        public Stream GetAnnouncements(int minutes, bool compress)
        {
            var announcmentCollection = new Dictionary<Guid, Announcement>();

            // 60L makes the product a long, so a large minutes value does not overflow int; for
            // example, 1400 minutes gives 84,000,000 ms.
            long timestampMS = minutes * 60L * 1000;
            using (var eventEnumerator = new EventEnumerator<Announcement.Event>(string.Format(queryStringFormat, timestampMS), new Announcement.Event.Builder()))
            {
                Announcement.Event eventRecord = null;
                while (eventEnumerator.MoveNext())
                {
                    eventRecord = eventEnumerator.Current;
                    if (eventRecord.EventTypeId == AnnouncementLogEventSource.AnnouncementScheduledEventId)   // Started Event
                    {
                        // Add requires the id to be absent; it throws ArgumentException for an id
                        // already in the dictionary.
                        announcmentCollection.Add(eventRecord.AnnouncementId, new Announcement(eventRecord));
                    }
                    else { ProcessActivation(announcmentCollection, eventRecord); }
                }
            }
            // The stream holds every announcement in the dictionary, each with the activations
            // gathered during the loop.
            return new JsonStreamResponse<Announcement>(announcmentCollection.Values, compress);
        }



        private void ProcessActivation(Dictionary<Guid, Announcement> lookup, Announcement.Event eventRecord)
        {
            Announcement group = null;
            // When the scheduled event for an announcement lies outside the window, its first
            // other event creates a placeholder Announcement that holds only the two ids.
            if (!lookup.TryGetValue(eventRecord.AnnouncementId, out group))
            {
                group = new Announcement(eventRecord.EventRecordId, eventRecord.AnnouncementId);
                lookup.Add(eventRecord.AnnouncementId, group);
            }

            switch (eventRecord.EventTypeId)
            {
                case AnnouncementLogEventSource.AnnouncementRemovedEventId:    // Remove Requested Event
                    group.RemovedTime = eventRecord.EventCreationTime;
                    break;

                case AnnouncementLogEventSource.AnnouncementRoutedEventId:    // StartPlayback Activated Event
                    group.ActivationCollection.Add(new Announcement.Activation(eventRecord));
                    break;

                case AnnouncementLogEventSource.AnnouncementRouteEndedEventId:    // StartPlayback Deactivated Event
                    // Route-ended closes the last activation in the list. After routed, routed,
                    // ended, the second activation gets EndedTime and the first stays open.
                    var existingActivation = group.ActivationCollection.LastOrDefault();
                    if (existingActivation == null)
                    {
                        // startup has just started so we never saw the activation
                        existingActivation = new Announcement.Activation();
                        group.ActivationCollection.Add(existingActivation);
                    }
                    // The PlayInstanceId from the ending event overwrites the activation's value,
                    // which also fills it in for a placeholder activation.
                    existingActivation.EndedTime = eventRecord.EventCreationTime;
                    existingActivation.PlayInstanceId = eventRecord.PlayInstanceId;
                    break;
            }
        }
    }
}
