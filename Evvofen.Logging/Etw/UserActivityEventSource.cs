/*
 * Records operator actions as LogAlways events on the Operational channel: logins and logouts,
 * failed logins, clearing faults or warnings, starting and silencing alarms, zone changes, reset,
 * shutdown and the silence alert. Every event method first replaces a null or empty user with
 * "Unknown User" and then calls WriteEvent with its own ID constant and its arguments in parameter
 * order. No method checks IsEnabled itself, so the defaulting step runs on every call whether or
 * not a listener is attached.
 */
using Microsoft.Diagnostics.Tracing;

namespace Evvofen.Logging.Etw
{
    [EventSource(Name = UserActivityEventSource.En54EventSourceName)]
    public sealed class UserActivityEventSource : SingletonEventSource<UserActivityEventSource>
    {
        /// <summary>
        /// Provider name set on the class through the EventSource attribute above; listeners enable
        /// this source by this name.
        /// </summary>
        public const string En54EventSourceName = "EVVOFENAudio-EN54-UserActivity";
        /// <summary>
        /// Each ID appears twice, in one method's Event attribute and in its WriteEvent call;
        /// EventSource requires the two to match, so renumbering one without the other breaks that
        /// event.
        /// </summary>
        public const int LoggedInEventId = 1;
        public const int LoggedOutEventId = 2;
        public const int LoginFailedEventId = 3;
        public const int FaultsClearedEventId = 4;
        public const int AllFaultsClearedEventId = 5;
        public const int WarningsClearedEventId = 6;
        public const int AllWarningsClearedEventId = 7;
        public const int AlarmStartedEventId = 8;
        public const int AlarmSilencedEventId = 9;
        public const int AllAlarmSilencedEventId = 10;
        public const int ZonesChangedEventId = 11;
        public const int SystemResetEventId = 12;
        public const int SystemShutdownEventId = 13;
        public const int SilenceAlertPressedEventId = 14;
        public const int SilenceAlertExpiredEventId = 15;

        /// <summary>
        /// Calls the SingletonEventSource base with runAsStandalone set to true, as the other
        /// sources in this namespace do.
        /// </summary>
        public UserActivityEventSource()
           : base(runAsStandalone: true)
        {
        }

        [Event(LoggedInEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void LoggedIn(string user, string source)
        {
            // Only null and "" are replaced: a user of "   " is not empty and is logged as given.
            // The source argument is never defaulted and goes to WriteEvent unchanged.
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(LoggedInEventId, user, source);
        }

        [Event(LoggedOutEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void LoggedOut(string user, string source)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(LoggedOutEventId, user, source);
        }

        [Event(LoginFailedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void LoginFailed(string user, string source)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(LoginFailedEventId, user, source);
        }

        /// <summary>
        /// affectedFaults is one caller-built string, written as the second payload field after the
        /// user.
        /// </summary>
        [Event(FaultsClearedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void FaultsCleared(string user, string affectedFaults)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(FaultsClearedEventId, user, affectedFaults);
        }

        /// <summary>
        /// Carries only the user, so the event says all faults were cleared without naming any.
        /// </summary>
        [Event(AllFaultsClearedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AllFaultsCleared(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(AllFaultsClearedEventId, user);
        }

        /// <summary>
        /// Takes a parameter named affectedFaults, like FaultsCleared, but writes under
        /// WarningsClearedEventId.
        /// </summary>
        [Event(WarningsClearedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void WarningsCleared(string user, string affectedFaults)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(WarningsClearedEventId, user, affectedFaults);
        }

        [Event(AllWarningsClearedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AllWarningsCleared(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(AllWarningsClearedEventId, user);
        }

        [Event(AlarmStartedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AlarmStarted(string user, string alarmDescription)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(AlarmStartedEventId, user, alarmDescription);
        }

        [Event(AlarmSilencedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AlarmSilenced(string user, string alarmDescription)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(AlarmSilencedEventId, user, alarmDescription);
        }

        /// <summary>
        /// Same single-user payload as AllFaultsCleared, under ID 10.
        /// </summary>
        [Event(AllAlarmSilencedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void AllAlarmSilenced(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(AllAlarmSilencedEventId, user);
        }

        /// <summary>
        /// The payload is user, change, affectedZones in that order, matching the parameter order
        /// that the three-string WriteEvent overload sends to listeners.
        /// </summary>
        [Event(ZonesChangedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void ZonesChanged(string user, string change, string affectedZones)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(ZonesChangedEventId, user, change, affectedZones);
        }

        [Event(SystemResetEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void SystemReset(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(SystemResetEventId, user);
        }

        /// <summary>
        /// Logged like SystemReset, with only the user, possibly defaulted, as payload.
        /// </summary>
        [Event(SystemShutdownEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void SystemShutdown(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(SystemShutdownEventId, user);
        }

        [Event(SilenceAlertPressedEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void SilenceAlertPressed(string user, string source)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(SilenceAlertPressedEventId, user, source);
        }

        /// <summary>
        /// Also takes a user; when the caller has none for an expiry, passing null or empty logs it
        /// as "Unknown User" with the given source.
        /// </summary>
        [Event(SilenceAlertExpiredEventId, Level = EventLevel.LogAlways, Channel = EventChannel.Operational)]
        public void SilenceAlertExpired(string user, string source)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = "Unknown User";
            }
            WriteEvent(SilenceAlertExpiredEventId, user, source);
        }
    }
}
