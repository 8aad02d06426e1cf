/*
 * Exposes the log providers as a web service whose operations return JSON streams. A single
 * service instance handles concurrent calls, and all calls share the static providers, which keep
 * no per-call state. Each operation maps a minutes value of zero to DefaultMinutes and requests
 * gzip only when compression is exactly "gzip".
 */
using System.IO;
using System.ServiceModel;

namespace Evvofen.Logging.Service
{
    // Service to get log collections as JSON
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class LogWebService : ILogWebService
    {
        /// <summary>
        /// Used when a caller passes 0 minutes; any other value, negative ones included, is passed
        /// through unchanged.
        /// </summary>
        private const int DefaultMinutes = 1400;
        private static AnnouncementLogProvider announcementLog = new AnnouncementLogProvider();
        private static FaultLogProvider faultLog = new FaultLogProvider();
        private static ZoneAndAlarmLogProvider zonesAndAlarms = new ZoneAndAlarmLogProvider();
        private static ConfigurationLogProvider configChanges = new ConfigurationLogProvider();
        private static UserActivityLogProvider userActivity = new UserActivityLogProvider();

        // Test Connetion Service
        public string Echo(string message)
        {
            return message;
        }

        public Stream GetAnnouncements(int minutes, string compression)
        {
            // The gzip test is case-sensitive, so "GZIP" or a null compression returns
            // uncompressed JSON.
            return announcementLog.GetAnnouncements((minutes == 0) ? DefaultMinutes : minutes, (compression != null) && compression.Equals("gzip"));
        }

        public Stream GetFaults(int minutes, string compression)
        {
            return faultLog.GetFaults((minutes == 0) ? DefaultMinutes : minutes, (compression != null) && compression.Equals("gzip"));
        }

        public Stream GetZones(int minutes, string compression)
        {
            return zonesAndAlarms.GetZones((minutes == 0) ? DefaultMinutes : minutes, (compression != null) && compression.Equals("gzip"));
        }

        public Stream GetAlarms(int minutes, string compression)
        {
            return zonesAndAlarms.GetAlarms((minutes == 0) ? DefaultMinutes : minutes, (compression != null) && compression.Equals("gzip"));
        }

        public Stream GetConfigurationChanges(string compression)
        {
            // Configuration changes have no time window; every changeset in the audit files is
            // returned.
            return configChanges.GetConfigurationChanges((compression != null) && compression.Equals("gzip"));
        }

        public Stream GetUserActivity(int minutes, string compression)
        {
            return userActivity.GetUserActivity((minutes == 0) ? DefaultMinutes : minutes, (compression != null) && compression.Equals("gzip"));
        }
    }
}
