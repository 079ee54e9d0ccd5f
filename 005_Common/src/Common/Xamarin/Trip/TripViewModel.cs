/*
 * Holds a trip's editable settings for one device serial number and converts it to and from two
 * server shapes. TripVm carries upload data and alarm events inline; TripDocVm carries
 * TripUploadDataUrl and TripUploadEventsUrl strings instead. Both ToViewModel overloads need the
 * user's unit preferences so that each trip setting can be converted with them, while the reverse
 * mappings do without. Each pair copies the shared scalar fields one to one and renames StartTime
 * and EndTime to StartDate and EndDate. A trip read from one shape and written to the other loses
 * what only the first shape carries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.DeviceCloud.APIClient;
using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Extensions;
using Common.Xamarin.Trip.Setting;
using Common.Xamarin.User.Preferences;
using DeviceCloud.Domain;

namespace Common.Xamarin.Trip
{
    public static class TripMappingExtensions
    {
        /// <summary>
        /// userPreferences is passed unchanged to every trip setting's ToViewModel and is not used
        /// otherwise.
        /// </summary>
        public static TripViewModel ToViewModel(this TripVm netModel,
            IReadOnlyCollection<UserPreferenceViewModel> userPreferences)
        {
            if (netModel == null)
            {
                return null;
            }

            // Null collections stay null. TripUploadData keeps the net DeviceDataVm elements
            // without converting them, while settings and alarm events are converted one by one.
            // This mapping does not set the two URL properties.
            return new TripViewModel()
            {
                Name = netModel.Name,
                Id = netModel.Id,
                DeviceModelId = netModel.DeviceModelId,
                LocationId = netModel.LocationId,
                AccountId = netModel.AccountId,
                SerialNumber = netModel.SerialNumber,
                StartDate = netModel.StartTime,
                EndDate = netModel.EndTime,
                LoggingInterval = netModel.LoggingInterval,
                IsDeleted = netModel.IsDeleted,
                Settings = netModel.TripSettings?.Select(setting => setting.ToViewModel(userPreferences))
                    .ToObservableCollection(),
                TripUploadData = netModel.TripUploadData?.ToObservableCollection(),
                IsAlarmEnabled = netModel.IsAlarmEnabled,
                TripUploadEvents = netModel.TripUploadEvents?.Select(deviceAlarm => deviceAlarm.ToViewModel())
                    .ToObservableCollection(),
                IsAlarmWrapped = netModel.IsAlarmWrapped
            };
        }

        public static TripVm ToTripVm(this TripViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            // Reverse of the overload above: each collection becomes a List, with null staying
            // null, and the two URL properties are not sent.
            return new TripVm()
            {
                Name = viewModel.Name,
                Id = viewModel.Id,
                DeviceModelId = viewModel.DeviceModelId,
                LocationId = viewModel.LocationId,
                AccountId = viewModel.AccountId,
                SerialNumber = viewModel.SerialNumber,
                StartTime = viewModel.StartDate,
                EndTime = viewModel.EndDate,
                LoggingInterval = viewModel.LoggingInterval,
                IsDeleted = viewModel.IsDeleted,
                TripSettings = viewModel.Settings?.Select(setting => setting.ToNetModel()).ToList(),
                TripUploadData = viewModel.TripUploadData?.ToList(),
                IsAlarmEnabled = viewModel.IsAlarmEnabled,
                TripUploadEvents = viewModel.TripUploadEvents?.Select(deviceAlarm => deviceAlarm.ToNetModel()).ToList(),
                IsAlarmWrapped = viewModel.IsAlarmWrapped
            };
        }


        /// <summary>
        /// Maps the same scalars and settings as the TripVm overload but takes the two URLs in
        /// place of inline data, so TripUploadData and TripUploadEvents stay null on the result.
        /// </summary>
        public static TripViewModel ToViewModel(this TripDocVm netModel,
            IReadOnlyCollection<UserPreferenceViewModel> userPreferences)
        {
            if (netModel == null)
            {
                return null;
            }

            return new TripViewModel()
            {
                Name = netModel.Name,
                Id = netModel.Id,
                DeviceModelId = netModel.DeviceModelId,
                LocationId = netModel.LocationId,
                AccountId = netModel.AccountId,
                SerialNumber = netModel.SerialNumber,
                StartDate = netModel.StartTime,
                EndDate = netModel.EndTime,
                LoggingInterval = netModel.LoggingInterval,
                IsDeleted = netModel.IsDeleted,
                Settings = netModel.TripSettings?.Select(setting => setting.ToViewModel(userPreferences))
                    .ToObservableCollection(),
                IsAlarmEnabled = netModel.IsAlarmEnabled,
                IsAlarmWrapped = netModel.IsAlarmWrapped,
                TripUploadDataUrl = netModel.TripUploadDataUrl,
                TripUploadEventsUrl = netModel.TripUploadEventsUrl
            };
        }

        public static TripDocVm ToTripDocVm(this TripViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            // TripUploadData and TripUploadEvents are not written here, so loaded data and events
            // are not carried into a TripDocVm; only the URLs are.
            return new TripDocVm()
            {
                Name = viewModel.Name,
                Id = viewModel.Id,
                DeviceModelId = viewModel.DeviceModelId,
                LocationId = viewModel.LocationId,
                AccountId = viewModel.AccountId,
                SerialNumber = viewModel.SerialNumber,
                StartTime = viewModel.StartDate,
                EndTime = viewModel.EndDate,
                LoggingInterval = viewModel.LoggingInterval,
                IsDeleted = viewModel.IsDeleted,
                TripSettings = viewModel.Settings?.Select(setting => setting.ToNetModel()).ToList(),
                IsAlarmEnabled = viewModel.IsAlarmEnabled,
                IsAlarmWrapped = viewModel.IsAlarmWrapped,
                TripUploadDataUrl = viewModel.TripUploadDataUrl,
                TripUploadEventsUrl = viewModel.TripUploadEventsUrl
            };
        }
    }

    /// <summary>
    /// This TripViewModel is not the same as DataViewModel. DataViewModel is just for visualizing data, this 
    /// object is for editing/updating the settings associated with a trip.
    /// </summary>
    public class TripViewModel
    {
        /// <summary>
        /// Plain auto-properties with no base class, unlike the other view models, so nothing here
        /// goes through SetProperty.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A string, while the other ids on this model are longs; both mappings copy it as is.
        /// </summary>
        public string Id { get; set; }

        public long DeviceModelId { get; set; }

        public long LocationId { get; set; }

        public long AccountId { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Named StartTime and EndTime on both net models, and every mapping renames them.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int LoggingInterval { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsAlarmEnabled { get; set; }

        public bool IsAlarmWrapped { get; set; }

        /// <summary>
        /// Only the TripDocVm mappings read or write the two URLs.
        /// </summary>
        public string TripUploadEventsUrl { get; set; }

        public string TripUploadDataUrl { get; set; }

        /// <summary>
        /// Built with the user's unit preferences when read from either net model, and converted
        /// back without them.
        /// </summary>
        public ObservableCollection<TripSettingViewModel> Settings { get; set; }

        /// <summary>
        /// Keeps the API client's own DeviceDataVm type, so no conversion happens in either
        /// direction.
        /// </summary>
        public ObservableCollection<DeviceDataVm> TripUploadData { get; set; }

        /// <summary>
        /// Filled only from TripVm, and converted element by element to DeviceAlarmViewModel and
        /// back.
        /// </summary>
        public ObservableCollection<DeviceAlarmViewModel> TripUploadEvents { get; set; }
    }
}
