/*
 * One alarm event of a device or trip: the channel, its state, when it happened, the reading as
 * text, comments, and the channel settings in force at the time. The icon, colour and description
 * shown for it follow AlarmState through AlarmStateExtensions.
 */
using System;
using System.Collections.Generic;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Alarm
{
    public class DeviceAlarmViewModel : BaseViewModel
    {
        public long Id { get; set; }
        public long AccountId { get; set; }
        public string SerialNumber { get; set; }
        public string Channel { get; set; }
        public DateTime Timestamp { get; set; }
        public string AlarmData { get; set; }
        public string DataType { get; set; }
        public string UnitLabel { get; set; }
        public UiType UiType { get; set; }

        /// <summary>
        /// The reading followed by its unit, such as "-9.5F" or "45.2%".
        /// </summary>
        public string EventData => $"{AlarmData}{UnitLabel}";

        private AlarmState _alarmState;
        public AlarmState AlarmState
        {
            get => _alarmState;
            set
            {
                SetProperty(ref _alarmState, value);
                RaisePropertyChanged(nameof(AlarmIcon));
            }
        }

        private string _comments;
        public string Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public string CommentThread { get; set; }

        /// <summary>
        /// The settings of the channel when the event was recorded.
        /// </summary>
        public List<DeviceSettingVm> DeviceSettings { get; set; } = new List<DeviceSettingVm>();

        public string AlarmIcon => AlarmState.GetIconForState();
        public string AlarmDescription => AlarmState.GetAlarmDescription();
    }
}
