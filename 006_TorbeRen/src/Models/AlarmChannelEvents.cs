using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Bluetooth.Xamarin.Utils;
using TorbeRen.Enums;
using TorbeRen.Resources;

namespace TorbeRen.Models
{
    /// <summary>
    /// The alarm periods of one channel of a trip, with its limits (as recorded, temperatures in
    /// Celsius) and the totals and texts of the report's alarm summary.
    /// </summary>
    public class AlarmChannelEvents
    {
        public string Channel { get; set; } = "";
        public string DataType { get; set; } = "";
        public string UnitLabel { get; set; } = "";

        /// <summary>With no setting for the channel no reading is outside its limits.</summary>
        public double Max { get; set; } = double.MaxValue;
        public double Min { get; set; } = double.MinValue;

        public List<AlarmEventMeasurement> Measurements { get; } = new List<AlarmEventMeasurement>();

        public bool WasInAlarm => Measurements.Count > 0;

        /// <summary>"sensor1" reads "Channel 1"; other names are shown as they are.</summary>
        public string ChannelDescription =>
            Channel.StartsWith("sensor") ? "Channel " + Channel.Substring("sensor".Length) : Channel;

        public TimeSpan DurationOfAlarmFromEvents => Total(m => m.ConditionSource == AlarmMeasurementSource.FromEvent);

        public TimeSpan DurationOfAlarmOutsideOfEvents => Total(m => m.ConditionSource == AlarmMeasurementSource.OutsideOfEvent);

        public TimeSpan TotalAlarmDuration => DurationOfAlarmFromEvents + DurationOfAlarmOutsideOfEvents;

        public TimeSpan TotalTimeAlarmExceededMaximum => Total(m => m.ConditionType == AlarmConditionType.ExceededMaximumValue);

        public TimeSpan TotalTimeAlarmExceededMinimum => Total(m => m.ConditionType == AlarmConditionType.ExceededMinimumValue);

        /// <summary>
        /// Keeps a period found in the readings. A period with no condition is ignored, and so is
        /// one that starts inside an alarm-event period of the same kind, which already counts
        /// that time.
        /// </summary>
        public void AccumulateMeasurement(AlarmEventMeasurement measurement)
        {
            if (measurement.ConditionType == AlarmConditionType.Unknown || Measurements.Contains(measurement))
            {
                return;
            }

            var insideEvent = Measurements.Any(m => m.ConditionSource == AlarmMeasurementSource.FromEvent
                && m.ConditionType == measurement.ConditionType
                && measurement.ConditionStarted >= m.ConditionStarted
                && measurement.ConditionStarted <= m.ConditionEnded);
            if (!insideEvent)
            {
                Measurements.Add(measurement);
            }
        }

        /// <summary>Count of periods and the time above and below the limits.</summary>
        public string AlarmShortDescription
        {
            get
            {
                var result = $"{AlarmSummaryText.AlarmPeriods}: {Measurements.Count}\n";
                if (TimespanNotEmpty(TotalTimeAlarmExceededMaximum) && TimespanNotEmpty(TotalTimeAlarmExceededMinimum))
                {
                    result += FormatTimespan(TotalAlarmDuration, "Total Time in Alarm");
                }
                if (TimespanNotEmpty(TotalTimeAlarmExceededMaximum))
                {
                    result += FormatTimespan(TotalTimeAlarmExceededMaximum, "Total Time Alarm Exceeded Maximum");
                }
                if (TimespanNotEmpty(TotalTimeAlarmExceededMinimum))
                {
                    result += FormatTimespan(TotalTimeAlarmExceededMinimum, "Total Time Alarm Exceeded Minimum");
                }
                return result;
            }
        }

        /// <summary>
        /// The short description followed by two lines per period, in time order: its kind, source,
        /// start and start reading, then its end, end reading and duration, so that each line fits
        /// the page.
        /// </summary>
        public string AlarmLongDescription
        {
            get
            {
                var sb = new StringBuilder(AlarmShortDescription);
                foreach (var m in Measurements.OrderBy(m => m.ConditionStarted))
                {
                    var kind = m.ConditionType == AlarmConditionType.ExceededMaximumValue ? AlarmSummaryText.ExceededMaximum : AlarmSummaryText.ExceededMinimum;
                    var source = m.ConditionSource == AlarmMeasurementSource.FromEvent ? AlarmSummaryText.FromEvent : AlarmSummaryText.OutsideOfEvent;
                    sb.Append($"{kind} ({source}): {m.ConditionStarted:MM/dd/yyyy hh:mm tt} {Shown(m.ConditionStartedValue)}\n");
                    sb.Append($" - {m.ConditionEnded:MM/dd/yyyy hh:mm tt} {Shown(m.ConditionEndedValue)}, {FormattedTimespanDuration(m.Duration)}\n");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Days, hours and minutes that are not zero, e.g. "1 day, 2 hours, 5 minutes"; seconds
        /// only under a minute, and "0 minutes" for none.
        /// </summary>
        public static string FormattedTimespanDuration(TimeSpan duration)
        {
            var parts = new List<string>();
            AddPart(parts, duration.Days, AlarmSummaryText.Day);
            AddPart(parts, duration.Hours, AlarmSummaryText.Hour);
            AddPart(parts, duration.Minutes, AlarmSummaryText.Minute);
            if (duration.TotalMinutes < 1)
            {
                AddPart(parts, duration.Seconds, AlarmSummaryText.Second);
            }
            return parts.Count == 0 ? "0 " + AlarmSummaryText.Minute + "s" : string.Join(", ", parts);
        }

        public static bool TimespanNotEmpty(TimeSpan duration) => duration > TimeSpan.Zero;

        /// <summary>One line "label: duration".</summary>
        public static string FormatTimespan(TimeSpan duration, string label) => $"{label}: {FormattedTimespanDuration(duration)}\n";

        private static void AddPart(List<string> parts, int value, string unit)
        {
            if (value != 0)
            {
                parts.Add($"{value} {unit}{(value == 1 ? "" : "s")}");
            }
        }

        private TimeSpan Total(Func<AlarmEventMeasurement, bool> filter) =>
            Measurements.Where(filter).Aggregate(TimeSpan.Zero, (total, m) => total + m.Duration);

        /// <summary>A temperature in a Fahrenheit trip is shown converted from its recorded Celsius.</summary>
        private string Shown(double value)
        {
            var shown = DataType == "Temperature" && UnitLabel == "F" ? UnitConverters.BLEConvertToFahrenheit((float)value) : value;
            return $"{shown:0.00}{UnitLabel}";
        }
    }
}
