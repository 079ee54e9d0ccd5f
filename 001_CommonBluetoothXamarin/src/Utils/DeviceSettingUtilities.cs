/*
 * Turns logger setting values into display text. Start, memory and stop modes and the unit of
 * measure map to fixed labels, with "Unknown" for any other value. An alarm flag becomes "Yes" or
 * "No", and day, hour and minute counts are joined into a readable duration. All methods are
 * static and keep no state, so they can be called in any order.
 */
using System;
using Common.Bluetooth.Xamarin.Enums;
using Common.Xamarin.User.Preferences;
using DeviceCloud.Domain;

namespace Common.Bluetooth.Xamarin.Utils
{
    public static class DeviceSettingUtilities
    {
        public static string DeviceStartModeName(StartMode mode)
        {
            switch (mode)
            {
                case StartMode.DelayedTimeStart:
                    return "Delayed Time Start";
                case StartMode.ImmediateStart:
                    return "Immediate Start";
                case StartMode.PushButtonStart:
                    return "Push Button Start";
                // Any value not listed here falls to "Unknown", including a number cast to
                // StartMode that has no named member.
                default:
                    return "Unknown";
            }
        }

        public static string DeviceMemoryModeName(MemoryMode mode)
        {
            switch (mode)
            {
                case MemoryMode.WrapWhenMemoryFull:
                    return "Wrap When Memory Is Full";
                case MemoryMode.StopWhenMemoryFull:
                    return "Stop When Memory Is Full";
                default:
                    return "Unknown";
            }
        }

        public static string DeviceStopModeName(StopMode mode)
        {
            switch (mode)
            {
                case StopMode.NeverStop:
                    return "Never Stop";
                case StopMode.PushButtonStop:
                    return "Push Button Stop";
                default:
                    return "Unknown";
            }
        }

        public static string DeviceUnitOfMeasureName(UnitOfMeasure uom)
        {
            switch (uom)
            {
                case UnitOfMeasure.Fahrenheit:
                    return "Fahrenheit";
                case UnitOfMeasure.Celsius:
                    return "Celsius";
                default:
                    return "Unknown";
            }
        }

        public static string DeviceAlarmEnabledState(bool isAlarmEnabled)
        {
            return isAlarmEnabled ? "Yes" : "No";
        }

        /// <summary>
        /// Only counts above zero are written, joined by ", ", and a word is singular only when its
        /// count is exactly 1. For example, (0, 1, 30) gives "1 Hour, 30 Minutes" and (2, 0, 0)
        /// gives "2 Days".
        /// </summary>
        public static string DeviceDelayedStartTime(int days, int hours, int minutes)
        {
            string daysW = days == 1 ? "Day" : "Days";
            string hoursW = hours == 1 ? "Hour" : "Hours";
            string minutesW = minutes == 1
                ? "Minute"
                : "Minutes";
            string timeStr = "";
            if (days > 0)
            {
                timeStr += $"{days} {daysW}";
            }
            if (hours > 0)
            {
                // The separator is added only after an earlier part, so the text never starts with
                // a comma.
                if (timeStr != "")
                {
                    timeStr += ", ";
                }
                timeStr += $"{hours} {hoursW}";
            }
            if (minutes > 0)
            {
                if (timeStr != "")
                {
                    timeStr += ", ";
                }
                timeStr += $"{minutes} {minutesW}";
            }

            // When every count is zero or negative, nothing was written above, so this fixed
            // message replaces the empty string.
            if (timeStr == "")
            {
                timeStr = "Delayed start time not set.";
            }

            return timeStr;
        }

        /// <summary>
        /// Uses the same rules as DeviceDelayedStartTime with hours and minutes only. For example,
        /// (1, 0) gives "1 Hour" and (0, 0) gives the not-set message.
        /// </summary>
        public static string DeviceLoggingIntervalTime(int hours, int minutes)
        {
            string hoursW = hours == 1 ? "Hour" : "Hours";
            string minutesW = minutes == 1
                ? "Minute"
                : "Minutes";
            string timeStr = "";
            if (hours > 0)
            {
                timeStr += $"{hours} {hoursW}";
            }
            if (minutes > 0)
            {
                if (timeStr != "")
                {
                    timeStr += ", ";
                }
                timeStr += $"{minutes} {minutesW}";
            }

            if (timeStr == "")
            {
                timeStr = "Logging interval time not set.";
            }

            return timeStr;
        }
    }
}
