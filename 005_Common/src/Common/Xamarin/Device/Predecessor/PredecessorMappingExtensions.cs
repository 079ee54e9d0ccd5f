/*
 * Maps predecessors between PredecessorVm and PredecessorViewModel and returns null for null
 * input. Toward the view model, the server name fills both the lowercase name and the Name
 * inherited from SelectableItem. Back toward the server, only the lowercase name and serialNumber
 * are read.
 */
using Common.DeviceCloud.APIClient.Models;

namespace Common.Xamarin.Device.Predecessor
{
    public static class PredecessorMappingExtensions
    {
        public static PredecessorViewModel ToViewModel(this PredecessorVm netModel)
        {
            if (netModel == null)
                return null;

            return new PredecessorViewModel
            {
                name = netModel.Name,
                serialNumber = netModel.SerialNumber,
                Name = netModel.Name
            };
        }

        public static PredecessorVm ToNetModel(this PredecessorViewModel viewModel)
        {
            if (viewModel == null)
                return null;

            return new PredecessorVm
            {
                Name = viewModel.name,
                SerialNumber = viewModel.serialNumber,
            };
        }
    }
}
