/*
 * Converts device settings field by field between the server model DeviceSettingVm and
 * DeviceSettingViewModel, copying the same twelve fields in both directions. Both methods return
 * null for null input instead of throwing.
 */
using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Setting
{
    public static class DeviceSettingMappingExtensions
    {
        public static DeviceSettingViewModel ToViewModel(this DeviceSettingVm netModel)
        {
            if (netModel == null)
                return null;

            // The initializer runs the view model's setters, so the server's unrounded Min and Max
            // are stored as they are; rounding happens only when they are read.
            return new DeviceSettingViewModel
            {
                Id = netModel.Id,
                SerialNumber = netModel.SerialNumber,
                AccountId = netModel.AccountId,
                Channel = netModel.Channel,
                ChannelName = netModel.ChannelName,
                Alias = netModel.Alias,
                Min = netModel.Min,
                Max = netModel.Max,
                SentToDevice = netModel.SentToDevice,
                DataType = netModel.DataType,
                IsDeactivated = netModel.IsDeactivated,
                UnitLabel = netModel.UnitLabel
            };
        }

        /// <summary>
        /// Min and Max are read through the view model's rounding getters, so a stored Min of
        /// 3.14159 is sent to the server as 3.14.
        /// </summary>
        public static DeviceSettingVm ToNetModel(this DeviceSettingViewModel viewModel)
        {
            if (viewModel == null)
                return null;

            return new DeviceSettingVm
            {
                Id = viewModel.Id,
                SerialNumber = viewModel.SerialNumber,
                AccountId = viewModel.AccountId,
                Channel = viewModel.Channel,
                ChannelName = viewModel.ChannelName,
                Alias = viewModel.Alias,
                Min = viewModel.Min,
                Max = viewModel.Max,
                SentToDevice = viewModel.SentToDevice,
                DataType = viewModel.DataType,
                IsDeactivated = viewModel.IsDeactivated,
                UnitLabel = viewModel.UnitLabel
            };
        }
    }
}
