/*
 * Wraps the cloud REST client so the app's screens exchange view models instead of wire models.
 * Most methods read the current access token from the authentication service at call time, pass it
 * to the API interface, and map the reply with ToViewModel, or map the input with ToNetModel
 * before sending. The device model catalog is cached in DeviceModels by UpdateDeviceModelsAsync,
 * which must finish before GetDeviceModel can find anything. Trip creation and trip event history
 * skip the API interface and use HttpClient directly, and trip creation builds its URL from the
 * base address given to the constructor. Logout clears the token that the authenticated calls
 * read.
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

namespace BridaRa.Services
{
    public class DataService : IDataService
    {
        #region Private members

        /// <summary>
        /// Base address used only by AddNewTrip, which appends "/api/Trips", so a trailing slash
        /// here would put a double slash in that URL.
        /// </summary>
        private readonly string _apiUrl;
        private readonly IDataAPI _api;
        /// <summary>
        /// The token is read from this service on every call instead of being copied at
        /// construction, so a token replaced later is picked up by the next request.
        /// </summary>
        private readonly IAuthenticationService _authSvc;

        #endregion Private members

        #region Public members

        /// <summary>
        /// Static slot for one shared instance; this class never assigns it itself.
        /// </summary>
        public static DataService SharedDataService { get; set; }
        /// <summary>
        /// Stays null until UpdateDeviceModelsAsync completes, and each update replaces the whole
        /// list rather than merging into it.
        /// </summary>
        public List<DeviceModelViewModel> DeviceModels { get; private set; }

        #endregion Public members

        #region Constructor

        public DataService(string apiUrl, IDataAPI api, IAuthenticationService authService)
        {
            _apiUrl = apiUrl;
            _api = api;
            _authSvc = authService;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Fetches the full catalog each time and swaps in a freshly mapped list.
        /// </summary>
        public async Task UpdateDeviceModelsAsync()
        {
            var result = await _api.GetDeviceModelCatalog(_authSvc.Token.AccessToken);
            DeviceModels = result.Select(deviceModel => deviceModel.ToViewModel()).ToList();
        }

        /// <summary>
        /// Linear scan with string ==, an exact, case-sensitive match that returns the first hit.
        /// It returns null both when the catalog has not been loaded and when no model matches, so
        /// a model that exists on the server still yields null before UpdateDeviceModelsAsync has
        /// run.
        /// </summary>
        public DeviceModelViewModel GetDeviceModel(string modelNumber)
        {
            if (DeviceModels == null)
            {
                return null;
            }

            foreach (var model in DeviceModels)
            {
                if (model.Model == modelNumber)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// Paging and active-state arguments go to the server unchanged; the result is wrapped in
        /// an ObservableCollection so bound lists can react to later changes.
        /// </summary>
        public async Task<ObservableCollection<DeviceViewModel>> GetDevices(int pageSize, int pageIndex, bool isActive)
        {
            var result = await _api.GetDevices(pageSize, pageIndex, isActive, _authSvc.Token.AccessToken);
            return result.Select(device => device.ToViewModel())
                .ToObservableCollection();
        }

        /// <summary>
        /// Same mapping as GetDevices, but returned as a plain List.
        /// </summary>
        public async Task<List<DeviceViewModel>> GetDevicesInUserLocations(int pageSize, int pageIndex, bool isActive)
        {

            var result = await _api.GetDevicesInUserLocations(pageSize, pageIndex, isActive, _authSvc.Token.AccessToken);
            return result.Select(device => device.ToViewModel())
                          .ToList();
        }

        public async Task<ObservableCollection<DeviceViewModel>> GetDevicesForLocationPaginated(int locId, int pagesize, int index)
        {
            var result = await _api.GetDevicesForLocationPaginated(locId, pagesize, index, _authSvc.Token.AccessToken);
            return result.Select(device => device.ToViewModel())
                .ToObservableCollection();
        }

        public async Task<ObservableCollection<DeviceViewModel>> GetDevicesForALocation()
        {
            var result = await _api.GetDevicesForALocation(_authSvc.Token.AccessToken);
            return result.Select(device => device.ToViewModel())
                .ToObservableCollection();
        }

        public async Task<DeviceViewModel> GetDevice(string serialNumber)
        {
            var result = await _api.GetDevice(_authSvc.Token.AccessToken, serialNumber);
            return result.ToViewModel();
        }

        /// <summary>
        /// Only the serial number and key are copied into a fresh wizard model, so no other field
        /// of the passed device is sent for verification.
        /// </summary>
        public Task<VerifyDeviceVm> VerifyDeviceSerialNumberAndKeyAsync(DeviceViewModel device)
        {
            var newDeviceVm = new AddDeviceWizardViewModel
            {
                SerialNumber = device.SerialNumber,
                DeviceKey = device.DeviceKey
            };

            return _api.VerifyDeviceSerialNumberAndKey(newDeviceVm, _authSvc.Token.AccessToken);
        }

        public Task CreateDeviceAsync(DeviceViewModel device)
        {
            return _api.CreateDevice(device.ToNetModel(), _authSvc.Token.AccessToken);
        }

        public Task EditDevice(DeviceViewModel device)
        {
            return _api.EditDevice(_authSvc.Token.AccessToken, device.ToNetModel());
        }

        public Task DeleteDevice(string serialNumber)
        {
            return _api.DeleteDevice(_authSvc.Token.AccessToken, serialNumber);
        }

        /// <summary>
        /// Trailing spaces are stripped from each serial number in place before mapping, so "ABC123
        /// " becomes "ABC123" and compares equal to the same serial entered by the user; a null
        /// serial number would throw here.
        /// </summary>
        public async Task<List<DeviceSummaryViewModel>> GetLatestDeviceData()
        {
            var result = await _api.GetAllLatestDeviceData(_authSvc.Token.AccessToken);

            foreach (var item in result)
            {
                item.SerialNumber = item.SerialNumber.TrimEnd(' ');
            }

            return result.Select(summary => summary.ToViewModel()).ToList();
        }

        /// <summary>
        /// Any failure, whether network, a null reply or a null serial number, is swallowed and
        /// reported as null, so callers must treat null as "no data". Unlike the list overload,
        /// this trims spaces at both ends.
        /// </summary>
        public async Task<DeviceSummaryViewModel> GetLatestDeviceData(string serialnumber)
        {
            try
            {
                var result = await _api.GetLatestDeviceData(serialnumber, _authSvc.Token.AccessToken);
                result.SerialNumber = result.SerialNumber.Trim();
                return result.ToViewModel();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// IsActive is set only after the server call completes; if the call throws, the passed
        /// device is left unchanged.
        /// </summary>
        public async Task ReactivateDeviceAsync(DeviceViewModel device)
        {
            await _api.ReactivateDevice(device.SerialNumber, _authSvc.Token.AccessToken);

            device.IsActive = true;
        }

        public async Task<List<PredecessorViewModel>> GetPredecessorCandidates(string modelId)
        {
            var predecessors = await _api.GetPredecessorCandidates(modelId, _authSvc.Token.AccessToken);

            return predecessors.Select(predecessor => predecessor.ToViewModel()).ToList();
        }

        /// <summary>
        /// Applies the same in-place trailing-space trim as GetLatestDeviceData, but returns the
        /// wire models without mapping them.
        /// </summary>
        public async Task<List<DeviceSettingVm>> GetAllDeviceSettings()
        {
            var result = await _api.GetDeviceSettings(_authSvc.Token.AccessToken);
            foreach (var item in result)
            {
                item.SerialNumber = item.SerialNumber.TrimEnd(' ');
            }

            return result;
        }

        /// <summary>
        /// Downloads the settings of every device and filters on the client. The stored serial is
        /// trimmed but the argument is not, so "X1  " on the server matches "X1", while an argument
        /// of " X1" matches nothing.
        /// </summary>
        [Obsolete("This method has been deprecated. Please use GetDeviceSettingsBySerialNumber instead.", false)]
        public async Task<List<DeviceSettingVm>> GetDeviceSettings(string serialnumber)
        {
            var results = await _api.GetDeviceSettings(_authSvc.Token.AccessToken);
            return results.Where(x => x.SerialNumber.Trim() == serialnumber).ToList();
        }

        /// <summary>
        /// The filtering happens on the server, and serial numbers are returned as sent, without
        /// trimming.
        /// </summary>
        public Task<List<DeviceSettingVm>> GetDeviceSettingsBySerialNumber(string serinalNumber)
        {
            return _api.GetDeviceSettingsBySerialNumber(serinalNumber, _authSvc.Token.AccessToken);
        }

        public async Task<ObservableCollection<DeviceAlarmViewModel>> GetEventHistory(string serialNumber, int pagesize, int index)
        {
            var result = await _api.GetEventHistory(serialNumber, pagesize, index, _authSvc.Token.AccessToken);

            return result.Select(deviceAlarm => deviceAlarm.ToViewModel())
                .ToObservableCollection();
        }

        public Task UpdateDeviceAlarm(DeviceAlarmViewModel item)
        {
            return _api.UpdateDeviceAlarm(item.ToNetModel(), _authSvc.Token.AccessToken);
        }

        /// <summary>
        /// Each of the three alarm methods below differs only in the server endpoint that fixes the
        /// time window; all map the results the same way.
        /// </summary>
        public async Task<List<DeviceAlarmViewModel>> GetDeviceAlarm24HourFiltered(string serialnumber, string channel)
        {
            var result = await _api.GetDeviceAlarm24HourFiltered(serialnumber, channel, _authSvc.Token.AccessToken);

            return result.Select(deviceAlarm => deviceAlarm.ToViewModel())
                 .ToList();
        }

        public async Task<List<DeviceAlarmViewModel>> GetDeviceAlarm30DayFiltered(string serialnumber, string channel)
        {
            var result = await _api.GetDeviceAlarm30DayFiltered(serialnumber, channel, _authSvc.Token.AccessToken);
            return result.Select(deviceAlarm => deviceAlarm.ToViewModel())
                 .ToList();
        }

        public async Task<List<DeviceAlarmViewModel>> GetDeviceAlarm1YearFiltered(string serialnumber, string channel)
        {
            var result = await _api.GetDeviceAlarm1YearFiltered(serialnumber, channel, _authSvc.Token.AccessToken);
            return result.Select(deviceAlarm => deviceAlarm.ToViewModel())
                 .ToList();
        }

        /// <summary>
        /// The hour count is passed through unchecked, and the readings come back as wire models.
        /// </summary>
        public Task<List<DeviceDataVm>> GetHistoryDeviceData(string serialNumber, string channel, int hours)
        {
            return _api.GetDeviceDataHistory(serialNumber, channel, hours, _authSvc.Token.AccessToken);
        }

        public Task<List<DeviceDataVm>> GetDeviceDay(string serialnumber, string channel)
        {
            return _api.GetDeviceDay(serialnumber, channel, _authSvc.Token.AccessToken);
        }

        public Task<List<DeviceDataVm>> GetDeviceMonth(string serialnumber, string channel)
        {
            return _api.GetDeviceMonth(serialnumber, channel, _authSvc.Token.AccessToken);
        }

        public Task<List<DeviceDataVm>> GetDeviceYear(string serialnumber, string channel)
        {
            return _api.GetDeviceYear(serialnumber, channel, _authSvc.Token.AccessToken);
        }

        public async Task<List<LocationViewModel>> GetAllLocations()
        {
            var locations = await _api.GetAllLocations(_authSvc.Token.AccessToken);

            return locations.Select(location => location.ToViewModel())
                          .ToList();
        }

        public async Task<List<LocationViewModel>> GetUserLocations()
        {
            var locations = await _api.GetUsersLocation(_authSvc.Token.AccessToken);

            return locations.Select(location => location.ToViewModel())
                          .ToList();
        }

        public async Task<LocationViewModel> GetLocation(long id)
        {
            var location = await _api.GetLocation(id, _authSvc.Token.AccessToken);

            return location.ToViewModel();
        }

        /// <summary>
        /// The defaults request page 1 with a page size of 0 across both active and inactive
        /// locations; the status enum goes to the server as its integer value.
        /// </summary>
        public async Task<List<LocationViewModel>> GetAllLocationsWithDevices(int pageSize = 0, int pageIndex = 1, LocationActiveStatus status = LocationActiveStatus.BothActiveAndInactive)
        {
            var locations = await _api.GetAllLocationsWithDevices(pageSize, pageIndex, (int)status, _authSvc.Token.AccessToken);
            return locations.Select(location => location.ToViewModel())
                          .ToList();
        }

        public Task AddNewLocation(LocationViewModel location)
        {
            return _api.AddNewLocation(location.ToNetModel(), _authSvc.Token.AccessToken);
        }

        public Task EditLocation(LocationViewModel location)
        {
            return _api.EditLocation(location.ToNetModel(), _authSvc.Token.AccessToken);
        }

        public Task DeleteLocation(long id)
        {
            return _api.DeleteLocation(id, _authSvc.Token.AccessToken);
        }

        public async Task<List<LocationViewModel>> GetCurrentUserLocationsWithTransport()
        {
            var locations = await _api.GetCurrentUserLocationsWithTransport(_authSvc.Token.AccessToken);

            return locations.Select(location => location.ToViewModel()).ToList();
        }

        public Task<List<ChannelDetailVm>> GetDeviceSummary(string serialNumber)
        {
            return _api.GetDeviceSummary(serialNumber, _authSvc.Token.AccessToken);
        }

        /// <summary>
        /// No token is sent, since this runs before the user has an account; the leading 0 is
        /// passed to the server as given.
        /// </summary>
        public async Task<UserViewModel> RegisterNewAccount(RegisterAccountViewModel newAccount)
        {
            var response = await _api.RegisterNewAccount(0, newAccount.ToDataVM());
            return response.ToViewModel();
        }

        /// <summary>
        /// Only the token is cleared; cached device models and the logged-in user held by the
        /// authentication service stay as they were.
        /// </summary>
        public void Logout()
        {
            _authSvc.Token = null;
        }

        public Task GenerateReport(ReportRequestViewModel report)
        {
            return _api.GenerateReport(report.ToNetModel(), _authSvc.Token.AccessToken);
        }

        /// <summary>
        /// Mapping uses the logged-in user's preferences, so this needs LoggedInUser to be set as
        /// well as the token.
        /// </summary>
        public async Task<List<TripViewModel>> GetAllTrips()
        {
            var trips = await _api.GetAllTrips(_authSvc.Token.AccessToken);

            return trips.Select(trip => trip.ToViewModel(_authSvc.LoggedInUser.UserPreferences))
                          .ToList();
        }

        public async Task<List<TripViewModel>> GetAllTripsLite()
        {
            var trips = await _api.GetAllTripsLite(_authSvc.Token.AccessToken);

            return trips.Select(trip => trip.ToViewModel(_authSvc.LoggedInUser.UserPreferences))
                          .ToList();
        }

        public Task<List<DeviceDataVm>> GetTripCurveData(string id, string sensor)
        {
            return _api.GetTripCurveData(id, sensor, _authSvc.Token.AccessToken);
        }

        /// <summary>
        /// The id is used as the full request URL, and no authorization header is added. The status
        /// code is not checked, so any body that comes back is parsed as a list of alarms. A bad
        /// URL, a body that will not deserialize, or a null list all end in the catch and return
        /// null.
        /// </summary>
        public async Task<List<DeviceAlarmViewModel>> GetTripEventHistory(string id)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var result = await client.GetAsync(id);

                    var alarms = JsonConvert.DeserializeObject<List<DeviceAlarmVm>>(result.Content.ReadAsStringAsync().Result);

                    return alarms.Select(deviceAlarm => deviceAlarm.ToViewModel())
                        .ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a multipart form straight to the trips endpoint. The bearer value is the token's
        /// Raw text rather than the AccessToken passed to the API interface.
        /// </summary>
        public async Task AddNewTrip(TripViewModel trip)
        {
            using (var httpClient = new HttpClient())
            {
                // With Expect: 100-continue turned off, the client sends the body at once instead
                // of waiting for the server's interim reply.
                httpClient.DefaultRequestHeaders.ExpectContinue = false;

                var formData = new MultipartFormDataContent();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", _authSvc.Token.Raw);
                formData.Add(new StringContent(trip.Name), "Name");
                formData.Add(new StringContent(trip.SerialNumber), "SerialNumber");
                // The flag and numbers are sent as their default ToString() text; the dates go in
                // the round-trip format, which reads the same in every culture.
                formData.Add(new StringContent(trip.IsAlarmEnabled.ToString()), "IsAlarmEnabled");
                formData.Add(new StringContent(trip.LoggingInterval.ToString()), "LoggingInterval");
                formData.Add(new StringContent(trip.DeviceModelId.ToString()), "DeviceModelId");
                formData.Add(new StringContent(trip.StartDate.ToString("o")), "StartTime");
                formData.Add(new StringContent(trip.EndDate.ToString("o")), "EndTime");
                formData.Add(new StringContent(trip.AccountId.ToString()), "AccountId");
                formData.Add(new StringContent(trip.LocationId.ToString()), "LocationId");
                // Settings travel as a JSON string inside an ordinary text field.
                formData.Add(new StringContent(JsonConvert.SerializeObject(trip.Settings)), "TripSettings");

                // The data goes through object, JSON, UTF-8 bytes, Base64 text and UTF-8 bytes
                // again. An empty list serializes to "[]", bytes 5B 5D, which becomes "W10=" and
                // is sent as those four ASCII bytes.
                var content = new ByteArrayContent((Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(trip.TripUploadData))))));
                // The constructor's string becomes the disposition type, and the part is added
                // below without a name, so it carries only that type and the file name.
                content.Headers.ContentDisposition = new ContentDispositionHeaderValue("TripUploadData")
                {
                    FileName = "TripUploadData.txt"
                };
                formData.Add(content);

                // The events get the same JSON, Base64 and UTF-8 encoding as the trip data, in a
                // second file part.
                var eventsContent = new ByteArrayContent((Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(trip.TripUploadEvents))))));
                eventsContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("TripUploadEvents")
                {
                    FileName = "TripUploadEvents.txt"
                };
                formData.Add(eventsContent);

                var url = _apiUrl + "/api/Trips";

                // HttpClient does not throw on an error status, so a rejected upload is raised here.
                (await httpClient.PostAsync(url, formData)).EnsureSuccessStatusCode();
            }
        }

        public async Task<TripSummaryViewModel> GetTripSummary(string tripId)
        {
            var result = await _api.GetTripSummary(tripId, _authSvc.Token.AccessToken);
            return result.ToViewModel();
        }

        /// <summary>
        /// The trip is converted with ToTripVm instead of ToNetModel before it is sent for
        /// deletion.
        /// </summary>
        public async Task DeleteTrip(TripViewModel trip)
        {
            await _api.DeleteTrip(trip.ToTripVm(), _authSvc.Token.AccessToken);
        }

        #endregion Public Methods
    }
}
