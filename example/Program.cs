/*
 * Writes a user login, a fault that occurs and clears, a bulk zone change, an announcement that is
 * scheduled, routed and ended, and an alarm that goes active and then inactive. It then reads them
 * back through the viewer's view model. Print fully refreshes each list before listing it, so
 * every list shows what the logs hold at that moment.
 */
using System;
using System.Linq;
using Evvofen.Logging.Etw;
using Evvofen.Logging.Helpers;

namespace Evvofen.Logging.Example
{
    /// <summary>
    /// Logs a few events through the event sources, as the controller would, then builds the viewer's
    /// view model for the controller named in App.config and prints the rows of every list.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Logger takes its ids as strings and ControllerEventSource takes Guids; each pair of
            // events below shares its ids so that the two events can be paired when read.
            string faultId = Guid.NewGuid().ToString(), announcementId = Guid.NewGuid().ToString(), playId = Guid.NewGuid().ToString();
            Guid alarmId = Guid.NewGuid(), alarmPlayId = Guid.NewGuid();
            UserActivityEventSource.Write.LoggedIn("operator", "Desk 1");
            // Occurred and cleared carry the same id and number, which the log service merges into
            // one archived fault.
            Logger.Write.FaultOccurred(faultId, 12, "Amplifier 2 overheated");
            Logger.Write.FaultCleared(faultId, 12, "Amplifier 2 overheated");
            Logger.Write.ZoneBulkStateChanged("Alarmed", "Lobby, Car park");
            Logger.Write.AnnouncementScheduled(announcementId, "Prerecorded", "Desk 1", "Lobby");
            // The play id links the routing to its end, which gives the announcement one closed
            // activation.
            Logger.Write.AnnouncementRouted(announcementId, playId, "Desk 1", "Lobby");
            Logger.Write.AnnouncementRouteEnded(announcementId, playId);
            // Active opens an activation for this alarm and play id, and Inactive closes it.
            ControllerEventSource.Write.AlarmStateChanged(alarmId, alarmPlayId, "Evacuate", "Active");
            ControllerEventSource.Write.AlarmStateChanged(alarmId, alarmPlayId, "Evacuate", "Inactive");

            ViewModel.Current = new ViewModel();
            var view = ViewModel.Current;
            Console.WriteLine("Controller: " + view.DataViewModel.Data.ControllerAddress);
            Print("Current faults", view.ActiveFaults, f => f.Id + "  " + f.Description + "  since " + f.FirstOccurred);
            Print("Launchable alarms", view.ActiveLaunchableAlarms, a => a.Description + (a.Active ? "  active since " + a.ActivationTimestamp : "  inactive"));
            Print("Zone status", view.ActiveZoneStatus, z => z.Order + " " + z.Description + (z.Alarmed ? "  alarmed" : "") + (z.Faulted ? "  faulted" : ""));
            Print("Archived faults", view.ArchivedFaults, f => f.FaultNumber + " " + f.Description + "  occurred " + f.OccurredTime + ", cleared " + f.ClearedTime);
            Print("Archived alarms", view.ArchivedAlarms, a => a.Description + "  started " + a.StartedTime + ", stopped " + a.StoppedTime);
            Print("Archived announcements", view.ArchivedAnnouncementsViewModel.ArchivedAnnouncements, a => a.Description + "  in " + a.ActiveZones + "  routed " + a.RoutedTime + ", ended " + a.EndedTime);
            Print("Archived zones", view.ArchivedZones, z => z.ChangedTime + "  " + z.ZonesAffected + ": " + z.NewState);
            Print("Archived data changes", view.ArchivedDataChangesViewModel.ArchivedDataChanges, c => c.ChangeDateTime + "  " + c.User + ": " + string.Join("; ", c.Details.Select(d => d.Description)));
            Print("Archived user activity", view.ArchivedUserActivity, u => u.ActivityTime + "  " + u.User + " " + u.ActivityType + " " + u.ActivityLocation);
        }

        private static void Print<T>(string title, ObservableLog<T> log, Func<T, string> row) where T : new()
        {
            // Blocks until the full refresh is done; enumerating first would list whatever the log
            // held before. A failed refresh surfaces here as an AggregateException from Wait.
            log.RefreshFullAsync().Wait();
            Console.WriteLine(title + ":");
            foreach (var item in log)
            {
                Console.WriteLine("  " + row(item));
            }
        }
    }
}
