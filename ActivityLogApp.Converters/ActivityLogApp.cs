/*
 * Two stateless, one-way WPF value converters turn activity log data into display text.
 * UserActivityConverter picks one detail field of a UserActivityEvent based on its ActivityType
 * string. UserActivityTypeConverter maps those same type strings to readable labels. The two
 * converters work independently, and both throw NotSupportedException from ConvertBack, so a
 * binding that pushes values back through them fails.
 */
namespace ActivityLogApp.Converters
{
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
    
    using System.Globalization;
    using Evvofen.Logging.Service;
    
    /// <summary>
    /// Converts a UserActivityEvent into a presentation field.
    /// </summary>
    public class UserActivityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            UserActivityEvent activityEvent = value as UserActivityEvent;
            // A null value or any object that is not a UserActivityEvent shows the "..."
            // placeholder, not an empty string.
            if (activityEvent == null)
            {
                return "...";
            }

            // Matching is exact and case-sensitive, so "loggedin" falls to default and yields an
            // empty string. Each case returns its field, or string.Empty when that field is null
            // or empty; for example, ZonesChanged with a null ZonesAffected gives "". This branch
            // never returns null.
            switch (activityEvent.ActivityType)
            {
                case "LoggedIn":
                case "LoggedOut":
                case "LoginFailed":
                case "SilenceAlertPressed":
                case "SilenceAlertExpired":
                    return !String.IsNullOrEmpty(activityEvent.ActivityLocation) ? activityEvent.ActivityLocation : string.Empty;
                    
                case "FaultsCleared":
                case "WarningsCleared":
                    return !String.IsNullOrEmpty(activityEvent.FaultsAffected) ? activityEvent.FaultsAffected : string.Empty;

                case "AlarmStarted":
                case "AlarmSilenced":
                    return !String.IsNullOrEmpty(activityEvent.AlarmDescription) ? activityEvent.AlarmDescription : string.Empty;
                    
                case "ZonesChanged":
                    return !String.IsNullOrEmpty(activityEvent.ZonesAffected) ? activityEvent.ZonesAffected : string.Empty;

                // These types carry no detail field, so they share the default branch with unknown
                // types.
                case "SystemShutdown":
                case "AllAlarmsSilenced":
                case "SystemReset":
                case "AllFaultsCleared":
                case "AllWarningsCleared":
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only display conversion is supported.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Converts an activity type string to nicely formatted activity type.
    /// </summary>
    public class UserActivityTypeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sValue = value as string;
            // Non-string input, including null, skips the lookup and is returned unchanged.
            if (sValue != null)
            {
                switch (sValue)
                {
                    // Labels are written out by hand rather than split at capitals, so some
                    // reorder the words; AlarmSilenced becomes "Silenced Alarm".
                    case "LoggedIn": return "Logged In";
                    case "LoggedOut": return "Logged Out";
                    case "LoginFailed": return "Login Failed";
                    case "FaultsCleared": return "Cleared Faults";
                    case "WarningsCleared": return "Cleared Warnings";
                    case "AlarmStarted": return "Alarm Started";
                    case "AlarmSilenced": return "Silenced Alarm";
                    case "ZonesChanged": return "Zones Changed";
                    case "AllAlarmsSilenced": return "Silenced All Alarms";
                    case "SystemReset": return "System Reset";
                    case "AllFaultsCleared": return "Cleared All Faults";
                    case "AllWarningsCleared": return "Cleared All Warnings";
                    case "SystemShutdown": return "System Shutdown";
                    case "SilenceAlertPressed": return "Silence Alert Pressed";
                    case "SilenceAlertExpired": return "Silence Alert Expired";
                    
                    // An unrecognised string passes through as-is; "Custom" displays as "Custom".
                    default:
                        return value;
                }
            }

            return value;
        }

        /// <summary>
        /// Labels cannot be mapped back to type strings.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
