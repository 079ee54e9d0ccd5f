/*
 * Declares the operations the view models call for device cloud data: devices and their models,
 * settings, alarm events and readings, locations, trips, reports, account registration and logout.
 * Its members take and return the app's view models or the server's Vm types, so the mapping to
 * view models happens behind it. Only GetDeviceModel, Logout and the DeviceModels property are
 * synchronous; every other member returns a Task.
 */
using Common.DeviceCloud.APIClient;
using Common.DeviceCloud.APIClient.Models;
using Common.Xamarin.Device;
using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Device.Model;
using Common.Xamarin.Device.Predecessor;
using Common.Xamarin.Device.Summary;
using Common.Xamarin.Enums;
using Common.Xamarin.Extensions;
using Common.Xamarin.Report;
using Common.Xamarin.Services;
using Common.Xamarin.Trip;
using Common.Xamarin.Trip.Summary;
using Common.Xamarin.User;
using Common.Xamarin.User.Accounts;
using Common.Xamarin.User.Location;
using Common.Xamarin.User.Preferences;
using DeviceCloud.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Common.Xamarin.Services
{
    public interface IDataService
    {
        Task UpdateDeviceModelsAsync();
        DeviceModelViewModel GetDeviceModel(string modelNumber);
        /// <summary>
        /// Returns an ObservableCollection ready for binding, while GetDevicesInUserLocations
        /// returns a plain List for the same page parameters.
        /// </summary>
        Task<ObservableCollection<DeviceViewModel>> GetDevices(int pageSize, int pageIndex, bool isActive);
        Task<List<DeviceViewModel>> GetDevicesInUserLocations(int pageSize, int pageIndex, bool isActive);
        /// <summary>
        /// Paged by location id, page size and index; GetDevicesForALocation takes no location, so
        /// its scope rests with the implementation.
        /// </summary>
        Task<ObservableCollection<DeviceViewModel>> GetDevicesForLocationPaginated(int locId, int pagesize, int index);
        Task<ObservableCollection<DeviceViewModel>> GetDevicesForALocation();
        Task<DeviceViewModel> GetDevice(string serialNumber);
        Task<VerifyDeviceVm> VerifyDeviceSerialNumberAndKeyAsync(DeviceViewModel device);
        Task CreateDeviceAsync(DeviceViewModel device);
        Task EditDevice(DeviceViewModel device);
        Task DeleteDevice(string serialNumber);
        /// <summary>
        /// Two overloads: without arguments a list of summaries, with a serial number a single
        /// summary.
        /// </summary>
        Task<List<DeviceSummaryViewModel>> GetLatestDeviceData();
        Task<DeviceSummaryViewModel> GetLatestDeviceData(string serialnumber);
        Task ReactivateDeviceAsync(DeviceViewModel device);
        Task<List<PredecessorViewModel>> GetPredecessorCandidates(string modelId);
        Task<List<DeviceSettingVm>> GetAllDeviceSettings();
        Task<List<DeviceSettingVm>> GetDeviceSettings(string serialnumber);
        Task<List<DeviceSettingVm>> GetDeviceSettingsBySerialNumber(string serinalNumber);
        Task<ObservableCollection<DeviceAlarmViewModel>> GetEventHistory(string serialNumber, int pagesize, int index);
        Task UpdateDeviceAlarm(DeviceAlarmViewModel item);
        /// <summary>
        /// These three alarm queries share one signature and differ by the period named, 24 hours,
        /// 30 days or 1 year, for one device channel.
        /// </summary>
        Task<List<DeviceAlarmViewModel>> GetDeviceAlarm24HourFiltered(string serialnumber, string channel);
        Task<List<DeviceAlarmViewModel>> GetDeviceAlarm30DayFiltered(string serialnumber, string channel);
        Task<List<DeviceAlarmViewModel>> GetDeviceAlarm1YearFiltered(string serialnumber, string channel);
        /// <summary>
        /// Takes the period as a count of hours, where GetDeviceDay, GetDeviceMonth and
        /// GetDeviceYear fix it by name.
        /// </summary>
        Task<List<DeviceDataVm>> GetHistoryDeviceData(string serialNumber, string channel, int hours);
        Task<List<DeviceDataVm>> GetDeviceDay(string serialnumber, string channel);
        Task<List<DeviceDataVm>> GetDeviceMonth(string serialnumber, string channel);
        Task<List<DeviceDataVm>> GetDeviceYear(string serialnumber, string channel);
        Task<List<LocationViewModel>> GetAllLocations();
        Task<List<LocationViewModel>> GetUserLocations();
        Task<LocationViewModel> GetLocation(long id);
        /// <summary>
        /// Called with no arguments it asks for page index 1, page size 0 and both active and
        /// inactive locations.
        /// </summary>
        Task<List<LocationViewModel>> GetAllLocationsWithDevices(int pageSize = 0, int pageIndex = 1, LocationActiveStatus status = LocationActiveStatus.BothActiveAndInactive);
        Task AddNewLocation(LocationViewModel location);
        Task EditLocation(LocationViewModel location);
        Task DeleteLocation(long id);
        Task<List<LocationViewModel>> GetCurrentUserLocationsWithTransport();
        Task<List<ChannelDetailVm>> GetDeviceSummary(string serialNumber);
        Task<UserViewModel> RegisterNewAccount(RegisterAccountViewModel newAccount);
        void Logout();
        Task GenerateReport(ReportRequestViewModel report);
        Task<List<TripViewModel>> GetAllTrips();
        Task<List<TripViewModel>> GetAllTripsLite();
        Task<List<DeviceDataVm>> GetTripCurveData(string id, string sensor);
        Task<List<DeviceAlarmViewModel>> GetTripEventHistory(string id);
        Task AddNewTrip(TripViewModel trip);
        Task<TripSummaryViewModel> GetTripSummary(string tripId);
        Task DeleteTrip(TripViewModel trip);
        /// <summary>
        /// Read synchronously, with no request of its own.
        /// </summary>
        List<DeviceModelViewModel> DeviceModels { get; }
    }
}
