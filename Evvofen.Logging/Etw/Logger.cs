/*
 * Gives callers one shared object that forwards zone, fault and announcement log calls with string
 * IDs to three event sources, each fetched into a field when the Logger is constructed.
 */
namespace Evvofen.Logging.Etw
{
    public class Logger
    {
        // Log providers follow the Singleton pattern and are thread safe
        ZoneActivityLogEventSource zoneLog = SingletonEventSource<ZoneActivityLogEventSource>.Write;
        FaultLogEventSource faultLog = SingletonEventSource<FaultLogEventSource>.Write;
        AnnouncementLogEventSource announcementLog = SingletonEventSource<AnnouncementLogEventSource>.Write;

        /// <summary>
        /// Set by the first read of Write and returned by every later read, so callers share one
        /// Logger and its three source references.
        /// </summary>
        static Logger defaultInstance;
        public static Logger Write
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new Logger();
                }

                return defaultInstance;
            }
        }

        /// <summary>
        /// Throws ArgumentException when newState is null or empty, before the source checks
        /// whether it is enabled.
        /// </summary>
        public void ZoneBulkStateChanged(string newState, string affectedZones)
        {
            zoneLog.ZoneBulkStateChanged(newState, affectedZones);
        }

        /// <summary>
        /// Throws ArgumentException on a null or empty id even when no listener is enabled; a null
        /// description is logged as empty.
        /// </summary>
        public void FaultCleared(string id, int faultNumber, string description)
        {
            faultLog.FaultCleared(id, faultNumber, description);
        }

        public void FaultOccurred(string id, int faultNumber, string description)
        {
            faultLog.FaultOccurred(id, faultNumber, description);
        }

        public void AnnouncementScheduled(string id, string type, string description, string desiredZones)
        {
            announcementLog.AnnouncementScheduled(id, type, description, desiredZones);
        }

        public void AnnouncementRemoved(string id)
        {
            announcementLog.AnnouncementRemoved(id);
        }

        public void AnnouncementRouted(string id, string playInstanceId, string description, string activeZones)
        {
            announcementLog.AnnouncementRouted(id, playInstanceId, description, activeZones);
        }

        public void AnnouncementRouteEnded(string id, string playInstanceId)
        {
            announcementLog.AnnouncementRouteEnded(id, playInstanceId);
        }
    }
}
