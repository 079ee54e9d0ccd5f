using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Trip;
using DeviceCloud.Domain;
using System;
using System.Linq;
using TorbeRen.Enums;
using TorbeRen.Models;
using TorbeRen.Resources;

namespace TorbeRen.Services
{
    /// <summary>
    /// This builds per-channel alarm periods for a trip in two passes. The first pass takes periods
    /// from the device's alarm events. The second finds periods from the raw readings crossing each
    /// channel's Min/Max. Results end up in TripAlarmEvents only after CalculateAlarmSummaries
    /// completes.
    /// </summary>
    public class TripDataAlarmProcessor
    {
        public TripViewModel TripData { get; private set; }

        public AlarmEventsCollection TripAlarmEvents { get; private set; } = new AlarmEventsCollection();

        /// <summary>
        /// With this constructor TripData stays null, so CalculateAlarmSummaries would fail until a
        /// trip is supplied.
        /// </summary>
        public TripDataAlarmProcessor() {

        }

        public TripDataAlarmProcessor(TripViewModel trip) {
            TripData = trip;
        }

        /// <summary>
        /// The whole result is built in a local collection and assigned at the end, so a parse
        /// failure partway through leaves the previous TripAlarmEvents in place.
        /// </summary>
        public void CalculateAlarmSummaries() {
            AlarmEventsCollection alarmEvents = new AlarmEventsCollection();

            // Create a temporary storage objects
            AlarmChannelEvents aceTemp = new AlarmChannelEvents();
            AlarmEventMeasurement aemTemp = new AlarmEventMeasurement();

            // Populate the alarm events collection
            double measurement = 0.0;
            // Events are walked in reverse of their stored order. AlarmData must parse as a
            // double, or Double.Parse throws and the calculation stops.
            foreach (DeviceAlarmViewModel item in TripData.TripUploadEvents.Reverse<DeviceAlarmViewModel>()) {
                measurement = Double.Parse(item.AlarmData);
                // Test for creating new AlarmChannelEvents object
                if (aceTemp.Channel == "") {
                    aceTemp.Channel = item.Channel;
                    SetupChannelMeasurement(aceTemp);
                    alarmEvents.AlarmChannels.Add(aceTemp);
                }
                else if (aceTemp.Channel != item.Channel) {
                    // The other channel's period stays open for its own reset; this channel takes
                    // up the period it left open, if any.
                    aceTemp = alarmEvents.FindChannel(item.Channel);
                    aemTemp = aceTemp.Measurements.LastOrDefault(m => m.ConditionEnded == DateTime.MinValue) ?? new AlarmEventMeasurement();
                }

                switch (item.AlarmState) {
                    // Record the start of an alarm max condition when the state is AL_MAX
                    case AlarmState.AL_MAX:
                        // Repeated AL_MAX events while a max period is already open are ignored,
                        // so one period spans from the first AL_MAX to its reset.
                        if (aemTemp.ConditionType != AlarmConditionType.ExceededMaximumValue) {
                            // Close out any previous aemTemp at this event
                            aemTemp.ConditionEnded = item.Timestamp;
                            aemTemp.ConditionEndedValue = measurement;

                            aemTemp = new AlarmEventMeasurement() {
                                ConditionSource = AlarmMeasurementSource.FromEvent,
                                ConditionType = AlarmConditionType.ExceededMaximumValue,
                                ConditionStarted = item.Timestamp,
                                ConditionStartedValue = measurement
                            };
                            aceTemp.Measurements.Add(aemTemp);
                        }
                        break;
                    // Record the start of an alarm min condition when the state is AL_MIN
                    case AlarmState.AL_MIN:
                        if (aemTemp.ConditionType != AlarmConditionType.ExceededMinimumValue) {
                            // Close out any previous aemTemp at this event
                            aemTemp.ConditionEnded = item.Timestamp;
                            aemTemp.ConditionEndedValue = measurement;

                            aemTemp = new AlarmEventMeasurement() {
                                ConditionSource = AlarmMeasurementSource.FromEvent,
                                ConditionType = AlarmConditionType.ExceededMinimumValue,
                                ConditionStarted = item.Timestamp,
                                ConditionStartedValue = measurement
                            };
                            aceTemp.Measurements.Add(aemTemp);
                        }
                        break;
                    // Record the end of an alarm max condition (reset at max) when the state is AL_MAX_NORM
                    case AlarmState.AL_MAX_NORM:
                        // A NORM event only closes a period of the matching type. A max reset
                        // arriving while a min period is open is ignored.
                        if (aemTemp.ConditionType == AlarmConditionType.ExceededMaximumValue) {
                            aemTemp.ConditionEnded = item.Timestamp;
                            aemTemp.ConditionEndedValue = measurement;
                            aemTemp = new AlarmEventMeasurement();
                        }
                        break;
                    // Record the end of an alarm min condition (reset at min) when the state is AL_MIN_NORM
                    case AlarmState.AL_MIN_NORM:
                        if (aemTemp.ConditionType == AlarmConditionType.ExceededMinimumValue) {
                            aemTemp.ConditionEnded = item.Timestamp;
                            aemTemp.ConditionEndedValue = measurement;
                            aemTemp = new AlarmEventMeasurement();
                        }
                        break;
                    default:
                        break;
                }
            }
            // A period still open after the last event is closed at the trip end date by
            // FinalizeMeasurement, in each channel with that channel's last event value.
            FinalizeMeasurement(aemTemp, measurement);
            foreach (var channel in alarmEvents.AlarmChannels) {
                foreach (var open in channel.Measurements.Where(m => m.ConditionEnded == DateTime.MinValue)) {
                    FinalizeMeasurement(open, Double.Parse(TripData.TripUploadEvents.First(e => e.Channel == channel.Channel).AlarmData));
                }
            }

            // Construct a list of trip data sorted by channel and timestamp
            var allData = TripData.TripUploadData.OrderBy(a => a.Channel).ThenBy(a => a.Timestamp).ToList();

            // Reset temp values
            aceTemp = new AlarmChannelEvents();
            aemTemp = new AlarmEventMeasurement();
            measurement = 0.0;

            // Find all the trip data that is outside of the alarm measurement alarm (defined by event alarms)
            foreach (var value in allData) {
                // Add the last alarm condition when we are changing alarm channels
                if (value.Channel != aceTemp.Channel) {
                    // close out the alarm data by creating the measurement, with the last reading
                    // of the channel it belongs to
                    FinalizeMeasurement(aemTemp, measurement);
                    // This is called even when aemTemp is empty, for example on the first reading.
                    // That relies on AccumulateMeasurement ignoring measurements with no
                    // condition.
                    aceTemp.AccumulateMeasurement(aemTemp);
                    // reset the temporary values
                    aemTemp = new AlarmEventMeasurement();
                    aceTemp = alarmEvents.FindChannel(value.Channel);
                    // An empty DataType means the channel had no alarm events in the first pass,
                    // so its limits have not yet been loaded from the settings.
                    if(aceTemp.DataType == "") {
                        SetupChannelMeasurement(aceTemp);
                    }
                    
                }
                measurement = value.Data;

                // If the trip data is greater than the max or less than the min we need to document an AlarmEventMeasurement instance
                if (value.Data >= aceTemp.Max) {
                    switch (aemTemp.ConditionType) {
                        case AlarmConditionType.Unknown:
                            aemTemp.ConditionSource = AlarmMeasurementSource.OutsideOfEvent;
                            aemTemp.ConditionType = AlarmConditionType.ExceededMaximumValue;
                            aemTemp.ConditionStarted = value.Timestamp;
                            aemTemp.ConditionStartedValue = measurement;
                            break;
                        // A direct jump from below Min to above Max ends the low period and opens
                        // a high one at the same timestamp, with no in-range gap between them.
                        case AlarmConditionType.ExceededMinimumValue:
                            aemTemp.ConditionEnded = value.Timestamp;
                            aemTemp.ConditionEndedValue = measurement;
                            aceTemp.AccumulateMeasurement(aemTemp);
                            aemTemp = new AlarmEventMeasurement() {
                                ConditionSource = AlarmMeasurementSource.OutsideOfEvent,
                                ConditionType = AlarmConditionType.ExceededMaximumValue,
                                ConditionStarted = value.Timestamp,
                                ConditionStartedValue = measurement
                            };
                            break;
                        case AlarmConditionType.ExceededMaximumValue:
                            break;
                        default:
                            break;
                    }
                }
                else if (value.Data <= aceTemp.Min) {
                    switch (aemTemp.ConditionType) {
                        case AlarmConditionType.Unknown:
                            aemTemp.ConditionSource = AlarmMeasurementSource.OutsideOfEvent;
                            aemTemp.ConditionType = AlarmConditionType.ExceededMinimumValue;
                            aemTemp.ConditionStarted = value.Timestamp;
                            aemTemp.ConditionStartedValue = measurement;
                            break;
                        case AlarmConditionType.ExceededMaximumValue:
                            aemTemp.ConditionEnded = value.Timestamp;
                            aemTemp.ConditionEndedValue = measurement;
                            aceTemp.AccumulateMeasurement(aemTemp);
                            aemTemp = new AlarmEventMeasurement() {
                                ConditionSource = AlarmMeasurementSource.OutsideOfEvent,
                                ConditionType = AlarmConditionType.ExceededMinimumValue,
                                ConditionStarted = value.Timestamp,
                                ConditionStartedValue = measurement
                            };
                            break;
                        case AlarmConditionType.ExceededMinimumValue:
                            break;
                        default:
                            break;
                    }
                }
                else {
                    // Reset the alarm measurement
                    if (aemTemp.ConditionSource != AlarmMeasurementSource.NotSpecified) {
                        aemTemp.ConditionEnded = value.Timestamp;
                        aemTemp.ConditionEndedValue = measurement;
                        aceTemp.AccumulateMeasurement(aemTemp);
                        aemTemp = new AlarmEventMeasurement();
                    }
                }
            }
            if(aemTemp.ConditionSource != AlarmMeasurementSource.NotSpecified) {
                FinalizeMeasurement(aemTemp, measurement);
                aceTemp.AccumulateMeasurement(aemTemp);
            }

            TripAlarmEvents = alarmEvents;

        }

        #region Private Methods
        /// <summary>
        /// The end time is clamped to the trip EndDate. A period that started after EndDate is
        /// given zero length instead of ending before it started. For example, a period starting at
        /// 10:05 with EndDate 10:00 ends at 10:05.
        /// </summary>
        private void FinalizeMeasurement(AlarmEventMeasurement measurement, double? dataValue = null) {
            if (measurement.ConditionType != AlarmConditionType.Unknown) {
                // Check to see if the alarm started outside the trip date
                // This can be a result of the data collecting longer than the trip duration
                if (measurement.ConditionStarted > TripData.EndDate) {
                    measurement.ConditionEnded = measurement.ConditionStarted;
                }
                else {
                    measurement.ConditionEnded = TripData.EndDate;
                }
                // With no value given the starting value is kept; a real reading of 0.0 is kept too.
                if (dataValue == null) {
                    measurement.ConditionEndedValue = measurement.ConditionStartedValue;
                }
                else {
                    measurement.ConditionEndedValue = dataValue.Value;
                }
            }
        }

        private void SetupChannelMeasurement(AlarmChannelEvents channelMeasurements) {
            // Only the first setting whose ChannelName matches is used. If none match, the
            // channel's existing type, unit and limits are left unchanged.
            foreach (var item in TripData.Settings) {
                if (item.ChannelName == channelMeasurements.Channel) {
                    channelMeasurements.DataType = item.DataType;
                    channelMeasurements.UnitLabel = item.UnitLabel;
                    channelMeasurements.Max = item.Max;
                    channelMeasurements.Min = item.Min;
                    break;
                }
            }
        }
        #endregion
    }
}
