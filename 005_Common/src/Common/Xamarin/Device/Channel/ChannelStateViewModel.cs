/*
 * Holds one channel's latest reading, alarm state, units and display colours, plus a cache of
 * historical readings that callers fill and then query by time window. MergeReadings adds fetched
 * readings to the cache and re-sorts it by time. PullReadingFromCache and the one-day, one-month
 * and one-year helpers read slices back out, measured from the local clock. The loading flags
 * IsCacheLoading, CacheState, IsCachePopulated and LoadingMessage are only stored here; the class
 * itself never sets them.
 */
using DeviceCloud.Domain;
using System;
using Common.Xamarin.Utils;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Common.Xamarin.Device.Channel
{
    /// <summary>
    /// A view model representing the state of a channel on a device
    /// </summary>
    public class ChannelStateViewModel : BaseViewModel
    {
        /// <summary>
        /// These are the same label literals that DeviceSettingViewModel switches on.
        /// </summary>
        public const string FahrenheitUnitLabel = "°F";
        public const string CelciusUnitLabel = "°C";
        public const string InHgUnitLabel = "inHg";
        public const string MmHgUnitLabel = "mmHg";

        private string _name;
        private string _alias;
        private string _reading;
        private DateTime _timeStamp;
        private AlarmState _alarmState;
        private string _dataType;
        private string _unitLabel;
        private ChannelSelection _channelSelection;
        private bool _isCacheLoading;
        private ChannelCacheState _cacheState;
        private bool _isCachePopulated;
        private bool _isSensorDisconnected;

        /// <summary>
        /// Name of the channel
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Human readable name of the channel, can be left with the default value, or edited by the user
        /// </summary>
        public string Alias
        {
            get => _alias;
            set => SetProperty(ref _alias, value);
        }

        /// <summary>
        /// The last reading taken by the channel
        /// </summary>
        public string Reading
        {
            get => _reading;
            set => SetProperty(ref _reading, value);
        }

        /// <summary>
        /// The time the last reading was taken
        /// </summary>
        public DateTime TimeStamp
        {
            get => _timeStamp;
            set => SetProperty(ref _timeStamp, value);
        }

        /// <summary>
        /// The current alarm state of the channel
        /// </summary>
        public AlarmState AlarmState
        {
            get => _alarmState;
            set
            {
                SetProperty(ref _alarmState, value);
                // ChannelReadingColor is also announced after every AlarmState assignment. Nothing
                // in this class derives the colour from the alarm state, so it must be set
                // separately.
                RaisePropertyChanged(nameof(ChannelReadingColor));
            }
        }

        /// <summary>
        /// The type of data the channel is taking readings of.
        /// Is also used on the UI to give relevant controls such as temperature scale conversion
        /// </summary>
        public string DataType
        {
            get => _dataType;
            set => SetProperty(ref _dataType, value);
        }

        public string UnitLabel
        {
            get => _unitLabel;
            set => SetProperty(ref _unitLabel, value);
        }

        private Color _channelReadingColor;
        public Color ChannelReadingColor
        {
            get => _channelReadingColor;
            set => SetProperty(ref _channelReadingColor, value);
        }

        private Color _channelTitleColor;
        public Color ChannelTitleColor
        {
            get => _channelTitleColor;
            set => SetProperty(ref _channelTitleColor, value);
        }

        public ChannelSelection ChannelSelection
        {
            get => _channelSelection;
            set => SetProperty(ref _channelSelection, value);
        }

        /// <summary>
        /// Each instance starts with its own empty list. The setter replaces the list without
        /// calling SetProperty.
        /// </summary>
        private List<DeviceDataVm> _readingCache = new List<DeviceDataVm>();
        public List<DeviceDataVm> ReadingCache
        {
            get => _readingCache;
            set => _readingCache = value;
        }

        /// <summary>
        /// Stamped with the local time when the object is constructed; nothing in this class
        /// updates it afterwards.
        /// </summary>
        public DateTime ReadingsCachedOn { get; set; } = DateTime.Now;

        public bool IsCacheLoading
        {
            get => _isCacheLoading;
            set => SetProperty(ref _isCacheLoading, value);
        }

        public ChannelCacheState CacheState
        {
            get => _cacheState;
            set => SetProperty(ref _cacheState, value);
        }

        public bool IsCachePopulated
        {
            get => _isCachePopulated;
            set => SetProperty(ref _isCachePopulated, value);
        }

        private string _loadingMessage = "";
        public string LoadingMessage
        {
            get => _loadingMessage;
            set => SetProperty(ref _loadingMessage, value);
        }

        public bool IsSensorDisconnected
        {
            get => _isSensorDisconnected;
            set => SetProperty(ref _isSensorDisconnected, value);
        }

        /// <summary>
        /// A clone gets a fresh empty ReadingCache, a new ReadingsCachedOn and default loading
        /// flags; only the display state, colours, selection and the disconnection flag are copied.
        /// </summary>
        public ChannelStateViewModel Clone()
        {
            return new ChannelStateViewModel
            {
                Name = Name,
                Alias = Alias,
                Reading = Reading,
                TimeStamp = TimeStamp,
                AlarmState = AlarmState,
                DataType = DataType,
                UnitLabel = UnitLabel,
                ChannelReadingColor = ChannelReadingColor,
                ChannelTitleColor = ChannelTitleColor,
                ChannelSelection = ChannelSelection,
                IsSensorDisconnected = IsSensorDisconnected
            };
        }

        /// <summary>
        /// A linear scan with inclusive bounds, so a reading stamped exactly at starting or Ending
        /// is included. The result keeps the cache's order, which is ascending by time after
        /// MergeReadings. If starting is after Ending, the result is empty. DateTime comparison
        /// looks only at ticks, so readings and bounds should share the same clock kind.
        /// </summary>
        public List<DeviceDataVm> PullReadingFromCache(DateTime starting, DateTime Ending)
        {
            var readings = new List<DeviceDataVm>();
            foreach (var reading in ReadingCache)
            {
                if (reading.Timestamp >= starting && reading.Timestamp <= Ending)
                {
                    readings.Add(reading);
                }
            }
            return readings;
        }

        /// <summary>
        /// Appends the readings and then re-sorts the whole cache by Timestamp on every call.
        /// Duplicates are kept: merging the same batch twice leaves each reading in the cache
        /// twice, and the two copies end up adjacent because OrderBy is stable. A null argument
        /// makes AddRange throw.
        /// </summary>
        public void MergeReadings(List<DeviceDataVm> readings)
        {
            ReadingCache.AddRange(readings);
            var sortedReadings = ReadingCache.OrderBy(r => r.Timestamp);
            // The sorted result is a new list. Code holding the previous ReadingCache reference
            // sees the appended items in insertion order, not the sorted list.
            ReadingCache = new List<DeviceDataVm>(sortedReadings);
        }

        public List<DeviceDataVm> PullOneDayOfReadings()
        {
            // DateTime.Now is read twice, so the end bound is a moment later than start plus 24
            // hours.
            var starting = DateTime.Now.Subtract(TimeSpan.FromHours(24));
            var ending = DateTime.Now;
            return PullReadingFromCache(starting, ending);
        }

        public List<DeviceDataVm> PullOneMonthOfReadings()
        {
            // This is 30 × 24 hours back, not a calendar month.
            var starting = DateTime.Now.Subtract(TimeSpan.FromDays(30));
            var ending = DateTime.Now;
            return PullReadingFromCache(starting, ending);
        }

        public List<DeviceDataVm> PullOneYearOfReadings()
        {
            // This is 365 days back regardless of leap years; if the window contains 29 February,
            // it starts one calendar day after today's date a year earlier.
            var starting = DateTime.Now.Subtract(TimeSpan.FromDays(365));
            var ending = DateTime.Now;
            return PullReadingFromCache(starting, ending);
        }
    }
}
