/*
 * One channel's settings for a trip. Min and Max are kept as recorded (temperatures in Celsius);
 * the user's unit preferences, given at construction, pick the unit label for the DataType and
 * the adjusted limits shown in that unit. TripSettingMappingExtensions maps it to and from the
 * server's TripSettingVm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Xamarin.MinMaxSettings;
using Common.Xamarin.User.Preferences;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;

namespace Common.Xamarin.Trip.Setting
{
    public static class TripSettingMappingExtensions
    {
        public static TripSettingViewModel ToViewModel(this TripSettingVm netModel,
            IReadOnlyCollection<UserPreferenceViewModel> userPreferences)
        {
            if (netModel == null)
            {
                return null;
            }

            return new TripSettingViewModel(userPreferences)
            {
                Id = netModel.Id,
                TripId = netModel.TripId,
                ChannelName = netModel.ChannelName,
                DataType = netModel.DataType,
                Min = netModel.Min,
                Max = netModel.Max
            };
        }

        /// <summary>
        /// Sends the recorded limits and the unit label they are shown in.
        /// </summary>
        public static TripSettingVm ToNetModel(this TripSettingViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            return new TripSettingVm
            {
                Id = viewModel.Id,
                TripId = viewModel.TripId,
                ChannelName = viewModel.ChannelName,
                DataType = viewModel.DataType,
                UnitLabel = viewModel.UnitLabel,
                Min = viewModel.Min,
                Max = viewModel.Max
            };
        }
    }

    public class TripSettingViewModel : BaseViewModel, IMinMaxSettings
    {
        private readonly IReadOnlyCollection<UserPreferenceViewModel> _userPreferences;

        public TripSettingViewModel()
        {
        }

        public TripSettingViewModel(IReadOnlyCollection<UserPreferenceViewModel> userPreferences)
        {
            _userPreferences = userPreferences;
        }

        public long Id { get; set; }
        public string TripId { get; set; }
        public string ChannelName { get; set; }
        public string DataType { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }

        private string _unitLabel;
        /// <summary>
        /// The label of the user's preference for DataType ("C" or "F" for temperature) unless one
        /// was set; null when neither exists.
        /// </summary>
        public string UnitLabel
        {
            get => _unitLabel ?? _userPreferences?.FirstOrDefault(p => p.DataTypeName == DataType)?.UnitLabel;
            set => _unitLabel = value;
        }

        /// <summary>
        /// "sensor1" reads "Channel 1"; other names are shown as they are.
        /// </summary>
        public string AdjustedChannelName =>
            ChannelName != null && ChannelName.StartsWith("sensor") ? "Channel " + ChannelName.Substring("sensor".Length) : ChannelName;

        public double AdjustedMin => Adjust(Min);

        public double AdjustedMax => Adjust(Max);

        /// <summary>
        /// A temperature shown in Fahrenheit is converted from Celsius; anything else is shown as
        /// recorded.
        /// </summary>
        private double Adjust(double value)
        {
            if (DataType == "Temperature" && UnitLabel == "F")
            {
                return Math.Round(1.8 * value + 32, 1, MidpointRounding.AwayFromZero);
            }
            return value;
        }
    }
}
