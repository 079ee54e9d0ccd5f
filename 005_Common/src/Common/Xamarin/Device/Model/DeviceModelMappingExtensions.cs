/*
 * Maps device models between DeviceModelVm and DeviceModelViewModel. It copies the scalar fields
 * directly and maps each channel specification through ChannelSpecificationMappingExtensions. Both
 * directions return null for null input.
 */
using System.Linq;
using Common.Xamarin.Device.Channel.Specification;
using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Model
{
    public static class DeviceModelMappingExtensions
    {
        public static DeviceModelViewModel ToViewModel(this DeviceModelVm netModel)
        {
            if (netModel == null)
                return null;

            // The null-conditional operator keeps a null specification list null instead of
            // throwing. A null element becomes a null entry, because ToViewModel returns null for
            // it. The view model receives an array.
            return new DeviceModelViewModel
            {
                Id = netModel.Id,
                Model = netModel.Model,
                Name = netModel.Name,
                DeviceType = netModel.DeviceType,
                MaxBattery = netModel.MaxBattery,
                MinBattery = netModel.MinBattery,
                IsEthernetDevice = netModel.IsEthernetDevice,
                ChannelSpecifications = netModel.ChannelSpecifications?.Select(specification => specification.ToViewModel()).ToArray()
            };
        }

        public static DeviceModelVm ToNetModel(this DeviceModelViewModel viewModel)
        {
            if (viewModel == null)
                return null;

            // The reverse mapping builds a List for the server model, and a null list stays null
            // in the same way.
            return new DeviceModelVm
            {
                Id = viewModel.Id,
                Model = viewModel.Model,
                Name = viewModel.Name,
                DeviceType = viewModel.DeviceType,
                MaxBattery = viewModel.MaxBattery,
                MinBattery = viewModel.MinBattery,
                IsEthernetDevice = viewModel.IsEthernetDevice,
                ChannelSpecifications = viewModel.ChannelSpecifications?.Select(specification => specification.ToNetModel()).ToList()
            };
        }
    }
}
