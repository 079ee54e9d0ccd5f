/*
 * Converts device records between the cloud service's DeviceVm and the app's DeviceViewModel, in
 * both directions, as extension methods. Each direction returns null for a null input. Each maps
 * the logging interval between minutes and the LoggingInterval enum, and hands nested settings,
 * model and summary to their own ToViewModel or ToNetModel extensions. Nullable record fields get
 * defaults on the way in, so a round trip is not exact: a null or 0 interval comes back as 5, and
 * a null Timezone comes back as 0.
 */
using Common.Xamarin.Device.Model;
using Common.Xamarin.Device.Setting;
using Common.Xamarin.Device.Summary;
using Common.Xamarin.Extensions;
using DeviceCloud.Domain;
using System;
using System.Linq;

namespace Common.Xamarin.Device
{
    public static class DeviceMappingExtensions
    {

        public static DeviceViewModel ToViewModel(this DeviceVm netModel)
        {
            if(netModel == null)
            {
                return null;
            }

            LoggingInterval loggingInterval;
            // Only 5, 10, 15 and 30 minutes are accepted. A missing or 0 interval is treated as 5.
            // Any other value, say 20, throws ArgumentException with a message naming that value.
            switch (netModel.LoggingInterval) {
                case null:
                case 0:
                case 5:
                    loggingInterval = LoggingInterval.Five;
                    break;
                case 10:
                    loggingInterval = LoggingInterval.Ten;
                    break;
                case 15:
                    loggingInterval = LoggingInterval.Fifteen;
                    break;
                case 30:
                    loggingInterval = LoggingInterval.Thirty;
                    break;

                default:
                    throw new ArgumentException(string.Format("\"{0}\" is not mapped to a {1}", netModel.LoggingInterval, nameof(LoggingInterval)));
            }

            // Initializer order matters. DeviceModel is assigned before DeviceModelId, and the
            // DeviceModel setter copies the model's Id into DeviceModelId, so the record's own
            // DeviceModelId (or 0) is what remains. DeviceModel also comes before DeviceSummary,
            // whose setter computes the wifi icon and colour from IsEthernetDevice. A null
            // DeviceSettings on the record makes the property null, not the empty collection the
            // constructor creates. A null DeviceSummary is ignored by its setter.
            return new DeviceViewModel
            {
                AccountId = netModel.AccountId,
                SerialNumber = netModel.SerialNumber,
                DeviceKey = netModel.DeviceKey,
                Name = netModel.Name,
                Description = netModel.Description,
                LocationId = netModel.LocationId,
                TimeZone = netModel.Timezone ?? 0,
                LastNistSync = netModel.LastNistSync,
                PredecessorSerialNumber = netModel.PredecessorSerialNumber,
                IsActive = netModel.IsActive ?? false,
                HasLostConnectivity = netModel.HasLostConnectivity ?? false,
                DeviceDetail = netModel.DeviceDetail,
                DeviceSettings = netModel.DeviceSettings?.Select((deviceSetting) => deviceSetting.ToViewModel()).ToObservableCollection(),
                DeviceModel = netModel.DeviceModel?.ToViewModel(),
                DeviceModelId = netModel.DeviceModelId ?? 0,
                LocationName = netModel.LocationName,
                FirmwareVersion = netModel.FirmwareVersion,
                Altitude = netModel.Altitude,
                LoggingInterval = loggingInterval,
                Id = netModel.Id,
                DeviceSummary = netModel.DeviceSummary?.ToViewModel()
            };
        }

        /// <summary>
        /// Builds the record sent back to the service. The view model's non-null values fill every
        /// nullable record field, so a TimeZone of 0 or an IsActive of false is sent as a value,
        /// not as null.
        /// </summary>
        public static DeviceVm ToNetModel(this DeviceViewModel viewModel)
        {
            if(viewModel == null)
            {
                return null;
            }

            // Reverses the mapping in ToViewModel, turning the enum into minutes; for example,
            // Fifteen becomes 15.
            int? loggingInterval;
            switch (viewModel.LoggingInterval)
            {
                case LoggingInterval.Five: loggingInterval = 5; break;
                case LoggingInterval.Ten: loggingInterval = 10; break;
                case LoggingInterval.Fifteen: loggingInterval = 15; break;
                case LoggingInterval.Thirty: loggingInterval = 30; break;
                default: throw new ArgumentException(string.Format("{0} is not mapped to an int", viewModel.LoggingInterval));
            }

            return new DeviceVm
            {
                AccountId = viewModel.AccountId,
                SerialNumber = viewModel.SerialNumber,
                DeviceKey = viewModel.DeviceKey,
                DeviceModelId = viewModel.DeviceModelId,
                Name = viewModel.Name,
                Description = viewModel.Description,
                LocationId = viewModel.LocationId,
                Timezone = viewModel.TimeZone,
                LastNistSync = viewModel.LastNistSync,
                PredecessorSerialNumber = viewModel.PredecessorSerialNumber,
                IsActive = viewModel.IsActive,
                HasLostConnectivity = viewModel.HasLostConnectivity,
                DeviceDetail = viewModel.DeviceDetail,
                DeviceSettings = viewModel.DeviceSettings?.Select((deviceSetting) => deviceSetting.ToNetModel()).ToList(),
                DeviceModel = viewModel.DeviceModel?.ToNetModel(),
                LocationName = viewModel.LocationName,
                FirmwareVersion = viewModel.FirmwareVersion,
                Altitude = viewModel.Altitude,
                LoggingInterval = loggingInterval,
                Id = viewModel.Id,
                DeviceSummary = viewModel.DeviceSummary?.ToNetModel()
            };
        }
    }
}
