/*
 * Each test writes events with fresh ids or names, fetches a list from the log web service through
 * LogService, and picks out its own rows by that value. This is needed because every test shares
 * one host and one event log, so the lists also hold other tests' rows. The tests check how the
 * service builds rows from events: a fault's two events are merged, announcement and alarm
 * activations are opened and closed, bulk zone changes are kept and single ones are not, gzip is
 * applied only on request, and sources reject missing ids.
 */
using System;
using System.Linq;
using Evvofen.Logging.Etw;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvofen.Logging.Tests
{
    /// <summary>
    /// Events logged through the event sources and Logger, read back over HTTP from the log web
    /// service as the viewer's helpers call it.
    /// </summary>
    public class LogWebServiceTests
    {
        // Hosts the service, and with it this run's own event log, before any event is logged.
        private readonly string address = LogService.Address;

        /// <summary>
        /// A unique value per call marks a test's rows among those of other tests.
        /// </summary>
        private static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Single throws unless exactly one item matches, so each lookup also checks that the
        /// service returns the row once and not, for instance, as two rows.
        /// </summary>
        private static JToken Single(JToken list, string property, string value)
        {
            return list.Single(item => (string)item[property] == value);
        }

        [Fact]
        public void UserActivityIsReadBackWithItsTypeAndDetail()
        {
            string user = "operator-" + NewId();
            UserActivityEventSource.Write.ZonesChanged(user, "Muted", "Zone 1, Zone 2");
            UserActivityEventSource.Write.SystemShutdown(user);

            // This user's rows keep log order, which the type and record id checks below rely on.
            var rows = LogService.Get("userActivity?minutes=60").Where(r => (string)r["user"] == user).ToList();

            Assert.Equal(new[] { "ZonesChanged", "SystemShutdown" }, rows.Select(r => (string)r["activityType"]));
            Assert.Equal("Muted", (string)rows[0]["newZoneState"]);
            Assert.Equal("Zone 1, Zone 2", (string)rows[0]["zonesAffected"]);
            // The event log numbers records by their position, so the later event has the larger
            // record id.
            Assert.True((long)rows[1]["eventRecordId"] > (long)rows[0]["eventRecordId"]);
        }

        [Fact]
        public void UserActivityWithoutUserIsLoggedAsUnknownUser()
        {
            string panel = "panel-" + NewId();
            // With no user given, the row is found by its unique location instead.
            UserActivityEventSource.Write.LoggedIn(null, panel);

            var row = Single(LogService.Get("userActivity?minutes=60"), "activityLocation", panel);

            Assert.Equal("Unknown User", (string)row["user"]);
            Assert.Equal("LoggedIn", (string)row["activityType"]);
        }

        [Fact]
        public void ZoneBulkChangesAreReadBackButSingleZoneChangesAreNot()
        {
            string zones = "zones-" + NewId();
            Logger.Write.ZoneBulkStateChanged("Alarmed", zones);
            // The single-zone change carries the same zones text, so if it were read back the
            // filter would keep it and Assert.Single would fail.
            ZoneActivityLogEventSource.Write.ZoneStateChanged(Guid.NewGuid(), 1, zones, "Faulted");

            // Rows without zonesAffected are read as empty text, so the filter does not throw on
            // them.
            var rows = LogService.Get("zones?minutes=60").Where(r => ((string)r["zonesAffected"] ?? "").Contains(zones)).ToList();

            Assert.Single(rows);
            Assert.Equal("Alarmed", (string)rows[0]["newState"]);
        }

        [Fact]
        public void FaultOccurredThenClearedIsMergedIntoOne()
        {
            string id = NewId();
            Logger.Write.FaultOccurred(id, 42, "Amplifier 3 overheated");
            Logger.Write.FaultCleared(id, 42, "Amplifier 3 overheated");

            var fault = Single(LogService.Get("faults?minutes=60"), "faultId", id);

            Assert.Equal(42, (int)fault["faultNumber"]);
            Assert.Equal("Amplifier 3 overheated", (string)fault["description"]);
            // The check is greater or equal, since the two events can be logged close enough
            // together to share a timestamp.
            Assert.True((DateTime)fault["clearedTime"] >= (DateTime)fault["occurredTime"]);
        }

        [Fact]
        public void FaultClearedWithoutOccurrenceHasNoOccurredTime()
        {
            string id = NewId();
            // FaultLogEventSource takes the id as a Guid, and the row is matched by the same id's
            // text. With no occurrence logged there is no occurredTime, and the null description
            // reads back as empty text.
            FaultLogEventSource.Write.FaultCleared(Guid.Parse(id), 7, null);

            var fault = Single(LogService.Get("faults?minutes=60"), "faultId", id);

            Assert.Null(fault["occurredTime"]);
            Assert.NotNull(fault["clearedTime"]);
            Assert.Equal("", (string)fault["description"]);
        }

        [Fact]
        public void AnnouncementIsReadBackWithItsActivationsOpenedAndClosed()
        {
            string id = NewId(), first = NewId(), second = NewId();
            Logger.Write.AnnouncementScheduled(id, "Live", "Desk 1", "Zone 1, Zone 2");
            Logger.Write.AnnouncementRouted(id, first, "Desk 1", "Zone 1");
            Logger.Write.AnnouncementRouteEnded(id, first);
            Logger.Write.AnnouncementRouted(id, second, "Desk 1", "Zone 2");
            // Removing the announcement leaves the second activation open, as the checks below
            // show through its missing endedTime.
            Logger.Write.AnnouncementRemoved(id);

            var announcement = Single(LogService.Get("announcements?minutes=60"), "announcementId", id);
            var activations = announcement["activation"].ToList();

            Assert.Equal("Live", (string)announcement["type"]);
            Assert.Equal("Zone 1, Zone 2", (string)announcement["desiredZones"]);
            Assert.NotNull(announcement["removedTime"]);
            Assert.Equal(new[] { first, second }, activations.Select(a => (string)a["playInstanceId"]));
            Assert.Equal("Desk 1", (string)activations[0]["source"]);
            Assert.Equal("Zone 1", (string)activations[0]["activeZones"]);
            Assert.NotNull(activations[0]["endedTime"]);
            Assert.Null(activations[1]["endedTime"]);
        }

        [Fact]
        public void AlarmActivationsAreOpenedByActiveAndClosedByInactive()
        {
            Guid id = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid();
            ControllerEventSource.Write.AlarmStateChanged(id, first, "Evacuate", "Active");
            // Silenced leaves the activation open; only Inactive sets its stop time.
            ControllerEventSource.Write.AlarmStateChanged(id, first, "Evacuate", "Silenced");
            ControllerEventSource.Write.AlarmStateChanged(id, first, "Evacuate", "Inactive");
            ControllerEventSource.Write.AlarmStateChanged(id, second, "Evacuate", "Active");
            Guid onlySilenced = Guid.NewGuid();
            // An alarm that was only silenced and never active gets no row at all.
            ControllerEventSource.Write.AlarmStateChanged(onlySilenced, first, "Alert", "Silenced");

            var alarms = LogService.Get("alarms?minutes=60");
            var alarm = Single(alarms, "alarmId", id.ToString());
            var activations = alarm["activation"].ToList();

            Assert.Equal("Evacuate", (string)alarm["description"]);
            Assert.Equal(new[] { first.ToString(), second.ToString() }, activations.Select(a => (string)a["playInstanceId"]));
            Assert.True((DateTime)activations[0]["stopTime"] >= (DateTime)activations[0]["startTime"]);
            Assert.Null(activations[1]["stopTime"]);
            Assert.DoesNotContain(alarms, a => (string)a["alarmId"] == onlySilenced.ToString());
        }

        [Fact]
        public void ConfigurationChangesAreReadFromTheAuditFiles()
        {
            // Nothing is logged here: the test expects a changeset by 'engineer' to be present
            // already in the audit files the service reads.
            var changeset = Single(LogService.Get("configuration?minutes=60"), "user", "engineer");

            Assert.Equal("Zone 12 added", (string)changeset["details"][0]["description"]);
        }

        [Fact]
        public void GzipIsAppliedOnlyWhenAsked()
        {
            string id = NewId();
            Logger.Write.FaultOccurred(id, 3, "Line fault");

            var bytes = LogService.GetBytes("faults?minutes=60&compression=gzip");
            var faults = LogService.GetGzip("faults?minutes=60&compression=gzip");

            // A gzip body starts with the gzip signature bytes.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, bytes.Take(2));
            Assert.Equal(3, (int)Single(faults, "faultId", id)["faultNumber"]);
            // The compression value matches case-sensitively, so GZIP gets the plain JSON array.
            Assert.Equal((byte)'[', LogService.GetBytes("faults?minutes=60&compression=GZIP")[0]);
        }

        [Fact]
        public void EchoReturnsTheMessage()
        {
            // The JSON response is a quoted string, which parses to a string token.
            Assert.Equal("ping", (string)LogService.Get("Echo?message=ping"));
        }

        [Fact]
        public void SourcesRejectMissingIdsAndZoneStates()
        {
            // Empty or null fault ids and an empty zone state throw ArgumentException to the
            // caller instead of being logged.
            Assert.Throws<ArgumentException>(() => Logger.Write.FaultOccurred("", 1, "x"));
            Assert.Throws<ArgumentException>(() => Logger.Write.FaultCleared(null, 1, "x"));
            Assert.Throws<ArgumentException>(() => ZoneActivityLogEventSource.Write.ZoneStateChanged("", 1, "x", "Alarmed"));
            Assert.Throws<ArgumentException>(() => Logger.Write.ZoneBulkStateChanged("", "Zone 1"));
        }
    }
}
