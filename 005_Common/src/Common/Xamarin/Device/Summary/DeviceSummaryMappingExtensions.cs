/*
 * Converts a device summary between the service's DeviceSummaryVm and the app's
 * DeviceSummaryViewModel in both directions, field for field, and returns null for a null input.
 * The names differ in two places: LastTimestamp pairs with LastTimeStamp, and FahrenheitOrCelsius
 * pairs with UoM. Channels are converted one by one through the channel mapping extensions in
 * their original order, and a null channel list stays null.
 */
using System.Linq;

using Common.Xamarin.Extensions;
using Common.Xamarin.Device.Channel;

using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Summary
{
    public static class DeviceSummaryMappingExtensions
    {
        public static DeviceSummaryViewModel ToViewModel(this DeviceSummaryVm netModel)
        {
            if(netModel == null)
            {
                return null;
            }

            return new DeviceSummaryViewModel
            {
                Id = netModel.Id,
                SerialNumber = netModel.SerialNumber,
                DeviceName = netModel.DeviceName,
                Channels = netModel.Channels?.Select((ChannelStateVm channel) => channel.ToViewModel()).ToObservableCollection(),
                WifiStrength = netModel.WifiStrength,
                Battery = netModel.Battery,
                LocationName = netModel.LocationName,
                LocationId = netModel.LocationId,
                LastTimeStamp = netModel.LastTimestamp,
                UoM = netModel.FahrenheitOrCelsius,
                DeviceAlarmState = netModel.DeviceAlarmState
            };
        }

        /// <summary>
        /// Inverse of ToViewModel; the channel collection becomes a List for the record.
        /// </summary>
        public static DeviceSummaryVm ToNetModel(this DeviceSummaryViewModel viewModel)
        {
            if(viewModel == null)
            {
                return null;
            }

            return new DeviceSummaryVm
            {
                Id = viewModel.Id,
                SerialNumber = viewModel.SerialNumber,
                DeviceName = viewModel.DeviceName,
                Channels = viewModel.Channels?.Select((ChannelStateViewModel channel) => channel.ToNetModel()).ToList(),
                WifiStrength = viewModel.WifiStrength,
                Battery = viewModel.Battery,
                LocationName = viewModel.LocationName,
                LocationId = viewModel.LocationId,
                LastTimestamp = viewModel.LastTimeStamp,
                FahrenheitOrCelsius = viewModel.UoM,
                DeviceAlarmState = viewModel.DeviceAlarmState
            };
        }
    }
}
