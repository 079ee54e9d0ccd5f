/*
 * Sums alarm durations across a list of per-channel alarm records and turns the totals into a text
 * summary. Each total property loops over AlarmChannels on every read and adds the matching
 * per-channel value, so with an empty list every total is TimeSpan.Zero. FindChannel looks up a
 * channel record by name and creates one if none is found. CachedTrip holds a trip view model and
 * an upload-cancel flag in static properties shared by all callers.
 */
using System;
using System.Collections.Generic;
using Common.Xamarin.Trip;

namespace TorbeRen.Models
{
    public class AlarmEventsCollection
    {
        public List<AlarmChannelEvents> AlarmChannels { get; set; } = new List<AlarmChannelEvents>();
        
        public TimeSpan DurationOfAlarmFromEvents
        {
            get
            {
                var total = new TimeSpan();
                foreach (var channel in AlarmChannels)
                {
                    total = total + channel.DurationOfAlarmFromEvents;
                }
                return total;
            }
        }
        public TimeSpan DurationOfAlarmOutsideOfEvents
        {
            get
            {
                var total = new TimeSpan();
                foreach (var channel in AlarmChannels)
                {
                    total = total + channel.DurationOfAlarmOutsideOfEvents;
                }
                return total;
            }
        }
        /// <summary>
        /// Reads both totals, so each get loops over AlarmChannels twice.
        /// </summary>
        public TimeSpan TotalAlarmDuration
        {
            get
            {
                return DurationOfAlarmFromEvents + DurationOfAlarmOutsideOfEvents;
            }
        }
        public TimeSpan TotalTimeAlarmExceededMaximum
        {
            get
            {
                var total = new TimeSpan();
                foreach (var channel in AlarmChannels)
                {
                    total = total + channel.TotalTimeAlarmExceededMaximum;
                }
                return total;
            }
        }
        public TimeSpan TotalTimeAlarmExceededMinimum
        {
            get
            {
                var total = new TimeSpan();
                foreach (var channel in AlarmChannels)
                {
                    total = total + channel.TotalTimeAlarmExceededMinimum;
                }
                return total;
            }
        }

        /// <summary>
        /// Reads each total once up front so all three checks and strings use the same values.
        /// </summary>
        public string AlarmDescription
        {
            get
            {
                var totalAlarmDuration = TotalAlarmDuration;
                var totalTimeAlarmExceededMaximum = TotalTimeAlarmExceededMaximum;
                var totalTimeAlarmExceededMinimum = TotalTimeAlarmExceededMinimum;

                var result = "";
                // The overall total is added only when both the maximum and the minimum totals
                // pass TimespanNotEmpty. If only the maximum one passes, the result holds just the
                // maximum line.
                if (AlarmChannelEvents.TimespanNotEmpty(totalTimeAlarmExceededMaximum)
                    && AlarmChannelEvents.TimespanNotEmpty(totalTimeAlarmExceededMinimum))
                {
                    result += AlarmChannelEvents.FormatTimespan(totalAlarmDuration, "Total Time in Alarm");
                }

                if (AlarmChannelEvents.TimespanNotEmpty(totalTimeAlarmExceededMaximum))
                {
                    result += AlarmChannelEvents.FormatTimespan(totalTimeAlarmExceededMaximum, "Total Time Alarm Exceeded Maximum");
                }

                if (AlarmChannelEvents.TimespanNotEmpty(totalTimeAlarmExceededMinimum))
                {
                    result += AlarmChannelEvents.FormatTimespan(totalTimeAlarmExceededMinimum, "Total Time Alarm Exceeded Minimum");
                }

                return result;
            }
        }


        public AlarmEventsCollection()
        {
        }

        /// <summary>
        /// Matches names with string ==, an ordinal, case-sensitive comparison, and returns the
        /// first match in list order.
        /// </summary>
        public AlarmChannelEvents FindChannel(string channel)
        {
            foreach (var ch in AlarmChannels)
            {
                if (ch.Channel == channel)
                {
                    return ch;
                }
            }

            // With no match, the method adds a new record to AlarmChannels, so a lookup with an
            // unknown name grows the list. Later calls with that name return the same instance.
            AlarmChannelEvents newChannel = new AlarmChannelEvents() { Channel = channel };
            AlarmChannels.Add(newChannel);
            return newChannel;
        }
    }

    public static class CachedTrip
    {
        public static TripViewModel Trip { get; set; }
        public static bool CancelUploading { get; set; }
    }
}
