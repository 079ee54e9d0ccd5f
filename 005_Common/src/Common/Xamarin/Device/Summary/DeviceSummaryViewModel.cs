/*
 * Holds one device's summary for display: its identity, name, unit label, Wi-Fi and battery
 * levels, location, last timestamp, a device-level alarm state and a collection of per-channel
 * states. Every property except Id stores its value through the base class's SetProperty. HasAlarm
 * is not stored; it is computed on every read from the device state and the channel collection.
 * Clone builds a copy with a new channel collection whose entries are cloned one by one, so later
 * edits to the copy's channels do not reach the original's channel objects.
 */
using DeviceCloud.Domain;
using Common.Xamarin.Device.Channel;
using Common.Xamarin.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Common.Xamarin.Device.Summary
{
    /// <summary>
    /// Summary of a device containing a list of channel states and metadata about the device such as name and signal
    /// </summary>
    public class DeviceSummaryViewModel : BaseViewModel
    {
        public long Id { get; set; }

        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        private string _deviceName;
        public string DeviceName
        {
            get => _deviceName;
            set => SetProperty(ref _deviceName, value);
        }

        private string _uoM;
        public string UoM
        {
            get => _uoM;
            set => SetProperty(ref _uoM, value);
        }

        private ObservableCollection<ChannelStateViewModel> _channels;
        public ObservableCollection<ChannelStateViewModel> Channels
        {
            get => _channels;
            set => SetProperty(ref _channels, value);
        }

        private double _wifiStrength;
        public double WifiStrength
        {
            get => _wifiStrength;
            set => SetProperty(ref _wifiStrength, value);
        }

        private double _battery;
        public double Battery
        {
            get => _battery;
            set => SetProperty(ref _battery, value);
        }

        private string _locationName;
        public string LocationName
        {
            get => _locationName;
            set => SetProperty(ref _locationName, value);
        }

        private long _locationId;
        public long LocationId
        {
            get => _locationId;
            set => SetProperty(ref _locationId, value);
        }

        private DateTime _lastTimeStamp;
        public DateTime LastTimeStamp
        {
            get => _lastTimeStamp;
            set => SetProperty(ref _lastTimeStamp, value);
        }

        private AlarmState _deviceAlarmState;
        public AlarmState DeviceAlarmState
        {
            get => _deviceAlarmState;
            set => SetProperty(ref _deviceAlarmState, value);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (device state is neither NoAlarm nor
        /// AlarmAlternate) OR (some channel's state is neither). Example: a device in NoAlarm with
        /// one channel in MaxAlarmOut gives true, while a device in AlarmAlternate whose channels
        /// are all NoAlarm gives false. When the device part is true, the channels are not
        /// inspected. Channels must be non-null before this is read.
        /// </summary>
        public bool HasAlarm => DeviceAlarmState != AlarmState.NoAlarm 
                             && DeviceAlarmState != AlarmState.AlarmAlternate
                             || Channels.Any(channel => channel.AlarmState != AlarmState.NoAlarm 
                                                     && channel.AlarmState != AlarmState.AlarmAlternate);

        /// <summary>
        /// Each channel goes through ChannelStateViewModel.Clone, so the copy's channels start with
        /// empty reading caches. Channels must be non-null, or the foreach throws.
        /// </summary>
        public DeviceSummaryViewModel Clone()
        {
            var clone = new DeviceSummaryViewModel
            {
                Id = Id,
                SerialNumber = SerialNumber,
                DeviceName = DeviceName,
                UoM = UoM,
                WifiStrength = WifiStrength,
                Battery = Battery,
                LocationName = LocationName,
                LocationId = LocationId,
                LastTimeStamp = LastTimeStamp,
                DeviceAlarmState = DeviceAlarmState
            };

            clone.Channels = new ObservableCollection<ChannelStateViewModel>();
            foreach (var channel in Channels)
            {
                clone.Channels.Add(channel.Clone());
            }

            return clone;
        }
    }
}
