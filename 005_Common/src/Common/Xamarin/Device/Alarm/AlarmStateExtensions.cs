/*
 * Turns an AlarmState into what the UI shows for it: a two-way colour, an icon character, a
 * per-state colour and a readable description. Each method is a single switch with a default
 * branch. Values outside the listed cases, including numbers cast from server event types that
 * AlarmState does not define, therefore still get an icon, a colour and an empty description. Of
 * these methods, only GetColorForState depends on the running Application's resources.
 */
using DeviceCloud.Domain;
using Xamarin.Forms;

namespace Common.Xamarin.Device.Alarm
{
    public static class AlarmStateExtensions
    {
        /// <summary>
        /// NoAlarm, AlarmAcknowledged and AlarmAlternate get the first hex colour, and every other
        /// state, including undefined values, gets the second. DeviceSummaryViewModel.HasAlarm
        /// differs here: it still counts AlarmAcknowledged as an alarm.
        /// </summary>
        public static Color GetFormsColor(this AlarmState alarmState)
        {
            switch (alarmState)
            {
                case AlarmState.NoAlarm:
                case AlarmState.AlarmAcknowledged:
                case AlarmState.AlarmAlternate:
                    return Color.FromHex("#8DC63F");
                default:
                    return Color.FromHex("#FF7042");
            }
        }

        /// <summary>
        /// Each return value is one character from Unicode's private-use area, so the text showing
        /// it needs a font that defines these code points. AlarmAlternate, MinAlarmIn and
        /// MaxAlarmIn share one glyph. Unlisted states such as NoAlarm, LoggingStarted and the pump
        /// and aux states fall to the default glyph.
        /// </summary>
        public static string GetIconForState(this AlarmState alarmState)
        {
            switch (alarmState)
            {
                case AlarmState.LostConnectivity:
                    return "\uf6ac";
                case AlarmState.AlarmOut:
                    return "\uf0f3";
                case AlarmState.MaxAlarmOut:
                    return "\uf201";
                case AlarmState.MinAlarmOut:
                    return "\uf64d";
                case AlarmState.LowBattery:
                    return "\uf377";
                case AlarmState.AlarmAcknowledged:
                    return "\uf274";
                case AlarmState.ConnectivityRestored:
                    return "\uf0c1";
                case AlarmState.SettingsChange:
                    return "\uf013";
                case AlarmState.DeviceChecked:
                    return "\uf14a";
                case AlarmState.AlarmAlternate:
                case AlarmState.MinAlarmIn:
                case AlarmState.MaxAlarmIn:
                    return "\uf2f7";
                default:
                    return "\uf1eb";
            }
        }

        /// <summary>
        /// AlarmOut, LowBattery, LostConnectivity, MaxAlarmOut and MinAlarmOut give red. The
        /// restored, checked, logging and "In" states give green, and SettingsChange gives silver.
        /// AlarmAcknowledged and the default branch both use the PrimaryColor resource.
        /// </summary>
        public static Color GetColorForState(this AlarmState alarmState)
        {
            switch (alarmState)
            {
                case AlarmState.AlarmOut:
                case AlarmState.LowBattery:
                case AlarmState.LostConnectivity:
                case AlarmState.MaxAlarmOut:
                case AlarmState.MinAlarmOut:
                    return Color.Red;
                case AlarmState.AlarmAcknowledged:
                    // The resources are read at call time, so a started Application must hold a
                    // Color under PrimaryColor; a missing key or a value of another type makes the
                    // lookup or the cast throw.
                    return (Color) Application.Current.Resources["PrimaryColor"];
                case AlarmState.ConnectivityRestored:
                case AlarmState.DeviceChecked:
                case AlarmState.LoggingStarted:
                case AlarmState.AlarmAlternate:
                case AlarmState.MinAlarmIn:
                case AlarmState.MaxAlarmIn:
                    return Color.Green;
                case AlarmState.SettingsChange:
                    return Color.Silver;
                default:
                    return (Color) Application.Current.Resources["PrimaryColor"];
            }
        }

        /// <summary>
        /// Returns fixed English strings, not localised resources.
        /// </summary>
        public static string GetAlarmDescription(this AlarmState alarmState)
        {
            switch (alarmState)
            {
                case AlarmState.AlarmAcknowledged:
                    return "Alarm Acknowledge";
                // AlarmAlternate is described as Alarm In, which matches its grouping with
                // MinAlarmIn and MaxAlarmIn in the icon and colour switches.
                case AlarmState.AlarmAlternate:
                    return "Alarm In";
                case AlarmState.AlarmOut:
                    return "Alarm Out";
                case AlarmState.AuxInputClosed:
                    return "Aux Input Closed";
                case AlarmState.AuxInputOpen:
                    return "Aux Input Open";
                case AlarmState.ConnectivityRestored:
                    return "Connectivity Restored";
                case AlarmState.DeviceChecked:
                    return "Device Checked";
                case AlarmState.DispenseOff:
                    return "Dispense Off";
                case AlarmState.DispenseOn:
                    return "Dispense On";
                case AlarmState.LoggingStarted:
                    return "Logging Started";
                case AlarmState.LostConnectivity:
                    return "Lost Connectivity";
                case AlarmState.LowBattery:
                    return "Low Battery";
                case AlarmState.MaxAlarmIn:
                    return "Max Alarm In";
                case AlarmState.MaxAlarmOut:
                    return "Max Alarm Out";
                case AlarmState.MinAlarmIn:
                    return "Min Alarm In";
                case AlarmState.MinAlarmOut:
                    return "Min Alarm Out";
                case AlarmState.PowerInterrupted:
                    return "Power Interupted";
                case AlarmState.PumpError:
                    return "Pump Error";
                case AlarmState.PumpHeadOpen:
                    return "Pump Head Open";
                case AlarmState.PumpOffline:
                    return "Pump Offline";
                case AlarmState.SettingsChange:
                    return "Settings Changed";
                case AlarmState.NoAlarm:
                    return "No Alarm";
                // Any undefined state, such as an unknown EventType cast in
                // DeviceAlarmMappingExtensions, gets an empty string rather than an exception.
                default:
                    return "";
            }
        }
    }
}
