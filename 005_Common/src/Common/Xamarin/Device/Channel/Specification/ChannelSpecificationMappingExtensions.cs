/*
 * Copies a channel specification's name, data type, Max and Min between ChannelSpecificationVm and
 * ChannelSpecificationViewModel, returning null for null input. DeviceModelMappingExtensions calls
 * these methods for each entry of a model's specification list. The view model's Edit flag is not
 * sent to the server and comes back as false.
 */
using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Channel.Specification
{
    public static class ChannelSpecificationMappingExtensions
    {
        public static ChannelSpecificationViewModel ToViewModel(this ChannelSpecificationVm netModel)
        {
            if (netModel == null)
                return null;

            return new ChannelSpecificationViewModel
            {
                ChannelName = netModel.ChannelName,
                DataType = netModel.DataType,
                Max = netModel.Max,
                Min = netModel.Min,
            };
        }

        public static ChannelSpecificationVm ToNetModel(this ChannelSpecificationViewModel viewModel)
        {
            if (viewModel == null)
                return null;

            return new ChannelSpecificationVm
            {
                ChannelName = viewModel.ChannelName,
                DataType = viewModel.DataType,
                Max = viewModel.Max,
                Min = viewModel.Min,
            };
        }
    }
}
