/*
 * Runs the viewer's live and archived lists against the controller address exposed by LogService.
 * Most tests first write an event through one of the logging sources, keyed by a new Guid so rows
 * from other tests can't be confused with it. The test then runs a full or partial refresh and
 * checks how rows are merged. One test answers a request by hand through its own HttpListener to
 * show that a reset drops a fetch still under way. The auto-update test runs the list on its own
 * dispatcher thread. It reads the list only through that dispatcher, because the list is created
 * on that thread.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Evvofen.Logging.Etw;
using Evvofen.Logging.Helpers;
using Evvofen.Logging.Helpers.Active;
using Evvofen.Logging.Helpers.Archive;
using Evvofen.Logging.Service;
using Xunit;

namespace Evvofen.Logging.Tests
{
    /// <summary>
    /// The viewer's live and archived lists, fetched from the controller's hosting over HTTP.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// Tests build their queries from this address, except where a test opens its own listener
        /// on a free port.
        /// </summary>
        private readonly string address = LogService.Address;

        /// <summary>
        /// Brings an await back to the dispatcher's thread, as WPF's own context does; Mono's
        /// Dispatcher sets none.
        /// </summary>
        private class DispatcherContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            public DispatcherContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            /// <summary>
            /// Only Post is overridden, so awaits that resume through Post are queued on the
            /// dispatcher at Normal priority. Send keeps the base behaviour.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => callback(state)));
            }
        }

        [Fact]
        public async Task LiveListsAreReadFromTheControllerAndSortedById()
        {
            var faults = new CurrentFaults(CurrentFaults.BuildQuery(address));
            var alarms = new LaunchableAlarms(LaunchableAlarms.BuildQuery(address));
            var zones = new ActiveZoneStatusCollection(ActiveZoneStatusCollection.BuildQuery(address));
            await faults.RefreshFullAsync();
            await alarms.RefreshFullAsync();
            await zones.RefreshFullAsync();

            // The expected order F1, F2 shows rows are sorted by Id whatever order the controller
            // sends them in.
            Assert.Equal(new[] { "F1", "F2" }, faults.Select(f => f.Id));
            Assert.Equal(new DateTime(2026, 12, 14, 9, 12, 0), faults[1].FirstOccurredDateTime);
            // A fault sent without a first-occurrence time ends up with DateTime.MinValue rather
            // than an error.
            Assert.Equal(DateTime.MinValue, faults[0].FirstOccurredDateTime);
            Assert.True(alarms.Single().Active);
            Assert.True(zones.Single().Faulted);
        }

        [Fact]
        public async Task AResetDropsAFetchStillUnderWayAndTellsBindingsTheListIsEmpty()
        {
            // Nothing else listens on this free port, so the request the fault list sends there
            // waits until the test answers it by hand.
            string slow = "localhost:" + LogService.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + slow + "/");
            listener.Start();
            try
            {
                var faults = new CurrentFaults(CurrentFaults.BuildQuery(slow));
                // The context is requested before the fetch starts so the listener is already
                // waiting for the list's request.
                var request = listener.GetContextAsync();
                var pending = faults.RefreshFullAsync();
                // The reset points the list at the real address while the fetch to the slow
                // listener is still open.
                faults.Reset(CurrentFaults.BuildQuery(address));
                var context = await request;
                byte[] old = Encoding.UTF8.GetBytes("{\"faults\":[{\"id\":\"OLD\"}]}");
                context.Response.OutputStream.Write(old, 0, old.Length);
                context.Response.Close();
                // The late reply carries one fault, OLD, yet the list stays empty, so a reply from
                // the query that was replaced is thrown away.
                await pending;
                Assert.Empty(faults);

                await faults.RefreshFullAsync();
                Assert.Equal(2, faults.Count);
                int resets = 0;
                // The handler is attached only now, so it counts the notifications of the second
                // reset alone.
                faults.CollectionChanged += (o, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;
                faults.Reset(CurrentFaults.BuildQuery(slow));
                // One Reset notification and an empty list right away show Reset clears the list
                // itself before any new fetch.
                Assert.Equal(1, resets);
                Assert.Empty(faults);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public async Task ArchivedFaultsMergeALaterClearedTimeIntoTheRowHeld()
        {
            string id = Guid.NewGuid().ToString();
            Logger.Write.FaultOccurred(id, 9, "Mic fault");
            // The full query covers 60 minutes and the partial one 5, and both ask for
            // compression. The new event falls inside both windows.
            var faults = new ArchivedFaults(ArchivedFaults.BuildQuery(address, 60, true), ArchivedFaults.BuildQuery(address, 5, true));
            await faults.RefreshFullAsync();
            var row = faults.Single(f => f.FaultId == Guid.Parse(id));
            Assert.Null(row.ClearedTime);

            Logger.Write.FaultCleared(id, 9, "Mic fault");
            await faults.RefreshPartialAsync();

            // Same instance: the partial refresh writes the cleared time into the row already held
            // instead of adding or swapping a row.
            Assert.Same(row, faults.Single(f => f.FaultId == Guid.Parse(id)));
            Assert.NotNull(row.ClearedTime);
        }

        [Fact]
        public async Task ArchivedAlarmsHoldARowPerActivationAndAPartialRefreshBringsTheStop()
        {
            Guid id = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid();
            // One alarm id with two play instances: the first is started and stopped, and the
            // second is only started before the full refresh.
            ControllerEventSource.Write.AlarmStateChanged(id, first, "Evacuate", "Active");
            ControllerEventSource.Write.AlarmStateChanged(id, first, "Evacuate", "Inactive");
            ControllerEventSource.Write.AlarmStateChanged(id, second, "Evacuate", "Active");
            var alarms = new ArchivedAlarms(ArchivedAlarms.BuildQuery(address, 60, false), ArchivedAlarms.BuildQuery(address, 5, false));
            await alarms.RefreshFullAsync();
            var rows = alarms.Where(a => a.AlarmId == id).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Single(rows, r => r.PlayInstanceId == first && r.StoppedTime != null);

            ControllerEventSource.Write.AlarmStateChanged(id, second, "Evacuate", "Inactive");
            await alarms.RefreshPartialAsync();

            Assert.All(alarms.Where(a => a.AlarmId == id), a => Assert.NotNull(a.StoppedTime));
            // Still two rows after the partial refresh: the stop for the second play instance is
            // merged into its existing row rather than added.
            Assert.Equal(2, alarms.Count(a => a.AlarmId == id));
        }

        [Fact]
        public async Task ArchivedAnnouncementsHoldARowPerActivationWithAReadableDescription()
        {
            string alarm = Guid.NewGuid().ToString(), chime = Guid.NewGuid().ToString();
            // One announcement is routed to two zones and the chime to one, which gives three rows
            // in all.
            Logger.Write.AnnouncementScheduled(alarm, "PrerecordedAlarm", "Panel", "Lobby");
            Logger.Write.AnnouncementRouted(alarm, Guid.NewGuid().ToString(), "Panel", "Lobby");
            Logger.Write.AnnouncementRouted(alarm, Guid.NewGuid().ToString(), "Panel", "Car park");
            Logger.Write.AnnouncementScheduled(chime, "Chime", "Panel", "Lobby");
            Logger.Write.AnnouncementRouted(chime, Guid.NewGuid().ToString(), "Panel", "Lobby");
            var view = new ArchivedAnnouncementsViewModel(address, 60, 5, true, TimeSpan.FromMinutes(1));
            await view.ArchivedAnnouncements.RefreshFullAsync();

            var rows = view.ArchivedAnnouncements.Where(a => a.AnnouncementId == Guid.Parse(alarm)).ToList();
            // Each routing of the alarm announcement is a row, and PrerecordedAlarm is shown as
            // Pre-recorded Alarm while Chime stays as it is.
            Assert.Equal(new[] { "Pre-recorded Alarm", "Pre-recorded Alarm" }, rows.Select(r => r.Description));
            // The zones are sorted before comparing because the order of the two rows is not part
            // of what is checked.
            Assert.Equal(new[] { "Car park", "Lobby" }, rows.Select(r => r.ActiveZones).OrderBy(z => z));
            Assert.Equal("Chime", view.ArchivedAnnouncements.Single(a => a.AnnouncementId == Guid.Parse(chime)).Description);
        }

        [Fact]
        public async Task ArchivedZonesAndDataChangesAreFetched()
        {
            string zones = "Zone " + Guid.NewGuid();
            Logger.Write.ZoneBulkStateChanged("Muted", zones);
            var archivedZones = new ArchivedZones(ArchivedZones.BuildQuery(address, 60, false), ArchivedZones.BuildQuery(address, 5, false));
            var changes = new ArchivedDataChangesViewModel(address, 60, 5, true, TimeSpan.FromMinutes(1)).ArchivedDataChanges;
            await archivedZones.RefreshFullAsync();
            await changes.RefreshFullAsync();

            Assert.Equal("Muted", archivedZones.Single(z => z.ZonesAffected == zones).NewState);
            // No call in this test writes the engineer change, so the service at the address must
            // already hold it.
            Assert.Equal("Zone 12 added", changes.Single(c => c.User == "engineer").Details.Single().Description);
        }

        [Fact]
        public async Task ArchivedUserActivityHoldsARecordFetchedTwiceOnce()
        {
            string user = "operator " + Guid.NewGuid();
            UserActivityEventSource.Write.AlarmStarted(user, "Evacuate");
            var activity = new ArchivedUserActivity(ArchivedUserActivity.BuildQuery(address, 60, true), ArchivedUserActivity.BuildQuery(address, 5, true));
            await activity.RefreshFullAsync();
            // The full and partial windows both cover the new record, so it is fetched twice;
            // Single passes only if the second copy is merged.
            await activity.RefreshPartialAsync();

            var row = activity.Single(a => a.User == user);
            Assert.Equal("AlarmStarted", row.ActivityType);
            Assert.Equal("Evacuate", row.AlarmDescription);
        }

        [Fact]
        public void LogWebQueryReadsGzipAndPlainAlike()
        {
            string id = Guid.NewGuid().ToString();
            Logger.Write.FaultOccurred(id, 4, "Battery low");
            // Single enumerates each query, so both fetch the same faults, plain and with gzip
            // compression, and must decode to the same fault number.
            var plain = new LogWebQuery<Fault>(new Uri("http://" + address + "/log/faults?minutes=60"));
            var gzip = new LogWebQuery<Fault>(new Uri("http://" + address + "/log/faults?minutes=60&compression=gzip"), true);

            Assert.Equal(4, plain.Single(f => f.FaultId == Guid.Parse(id)).FaultNumber);
            Assert.Equal(4, gzip.Single(f => f.FaultId == Guid.Parse(id)).FaultNumber);
        }

        [Fact]
        public void AutoUpdatePollsAndMergesWithoutARefresh()
        {
            string id = Guid.NewGuid().ToString();
            Logger.Write.FaultOccurred(id, 5, "Line fault");
            ArchivedFaults faults = null;
            Dispatcher dispatcher = null;
            var started = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                // The context is set before the list is built so that its polling awaits resume on
                // this dispatcher thread.
                SynchronizationContext.SetSynchronizationContext(new DispatcherContext(dispatcher));
                // Both queries cover 60 minutes, so each poll still finds the clear written later.
                // Frequency is set before AutoUpdate is turned on.
                faults = new ArchivedFaults(ArchivedFaults.BuildQuery(address, 60, false), ArchivedFaults.BuildQuery(address, 60, false)) { AutoUpdateFrequency = TimeSpan.FromMilliseconds(100) };
                faults.AutoUpdate = true;
                // Work queued with BeginInvoke before Run starts waits in the queue and runs once
                // the dispatcher pumps.
                started.Set();
                Dispatcher.Run();
            }) { IsBackground = true };
            thread.Start();
            started.Wait();
            try
            {
                // The list is read on its own dispatcher thread. Blocking on Result is possible
                // only because the test thread is not that dispatcher.
                Func<Fault> row = () =>
                {
                    var read = new TaskCompletionSource<Fault>();
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => read.SetResult(faults.FirstOrDefault(f => f.FaultId == Guid.Parse(id)))));
                    return read.Task.Result;
                };
                // No refresh is called, so the row can only appear through auto-update polling,
                // within ten seconds.
                Assert.True(SpinWait.SpinUntil(() => row() != null, TimeSpan.FromSeconds(10)));
                var held = row();
                Logger.Write.FaultCleared(id, 5, "Line fault");

                // ClearedTime is read straight from the held row; it turns non-null only when a
                // poll merges the clear into that row.
                Assert.True(SpinWait.SpinUntil(() => held.ClearedTime != null, TimeSpan.FromSeconds(10)));
                Assert.Same(held, row());
            }
            finally
            {
                // The dispatcher runs on, so that a fetch still under way ends and frees its
                // connection.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => faults.AutoUpdate = false));
            }
        }
    }
}
