/*
 * The cloud REST contract that DeviceCloudClient builds with Refit. Every authorized call takes the
 * Authorization header value as the callers pass it ("bearer " plus the token); the token request
 * is a password-grant form post.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.DeviceCloud.APIClient.Models;
using DeviceCloud.Domain;
using DeviceCloud.Web.API.Models;
using Refit;

namespace Common.DeviceCloud.APIClient
{
    /// <summary>
    /// Refit generates the implementation. Each {name} in a route is filled from the parameter of
    /// that name or its AliasAs name, a [Body] parameter becomes the request body, and any other
    /// parameter goes into the query string.
    /// </summary>
    public interface IDataAPI
    {
        /// <summary>
        /// The dictionary is sent as form fields, one key=value pair per entry, and the JSON reply
        /// is read into TokenVm through its JsonProperty names.
        /// </summary>
        [Post("/token")]
        Task<TokenVm> GetToken([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data);

        /// <summary>
        /// Sends no Authorization header, so it can be called before login. The Task carries no
        /// result, and a non-success status surfaces as Refit's ApiException.
        /// </summary>
        [Post("/api/Account/ResetPassword")]
        Task RequestPasswordReset([Body] PasswordResetVm passwordReset);

        /// <summary>
        /// partnerId fills the route, so 7 requests /api/Account/Register/7. Like the reset call,
        /// this one takes no token.
        /// </summary>
        [Post("/api/Account/Register/{partnerId}")]
        Task<UserVm> RegisterNewAccount(int partnerId, [Body] RegisterViewModel account);

        [Get("/api/Users")]
        Task<List<UserVm>> GetAllUsers([Header("Authorization")] string token);

        /// <summary>
        /// username is placed into the path, so Refit escapes characters such as a space before
        /// sending it.
        /// </summary>
        [Get("/api/Users/ByUsername/{username}")]
        Task<UserVm> GetUserByUsername(string username, [Header("Authorization")] string token);

        [Get("/api/Users/{id}")]
        Task<UserVm> GetUser(long id, [Header("Authorization")] string token);

        [Post("/api/Users")]
        Task AddNewUser([Body] UserVm user, [Header("Authorization")] string token);

        [Put("/api/Users")]
        Task EditUser([Body] UserVm user, [Header("Authorization")] string token);

        /// <summary>
        /// Returns no content, so success shows only as the absence of an exception.
        /// </summary>
        [Delete("/api/Users/{id}")]
        Task DeleteUser(long id, [Header("Authorization")] string token);

        [Get("/api/DeviceModels")]
        Task<List<DeviceModelVm>> GetDeviceModelCatalog([Header("Authorization")] string token);

        /// <summary>
        /// pageSize, pageIndex and isActive are not in the route, so they become query parameters,
        /// as in /api/Devices?pageSize=20&amp;pageIndex=0&amp;isActive=true.
        /// </summary>
        [Get("/api/Devices")]
        Task<List<DeviceVm>> GetDevices(int pageSize, int pageIndex, bool isActive, [Header("Authorization")] string token);

        [Get("/api/Devices/InUserLocations")]
        Task<List<DeviceVm>> GetDevicesInUserLocations(int pageSize, int pageIndex, bool isActive, [Header("Authorization")] string token);

        /// <summary>
        /// AliasAs maps locId onto {id} and sends pagesize and index as pageSize and pageIndex, so
        /// a call with 5, 20, 0 requests /api/Locations/5/Devices?pageSize=20&amp;pageIndex=0.
        /// </summary>
        [Get("/api/Locations/{id}/Devices")]
        Task<List<DeviceVm>> GetDevicesForLocationPaginated([AliasAs("id")] int locId, [AliasAs("pageSize")] int pagesize, [AliasAs("pageIndex")] int index, [Header("Authorization")] string token);

        [Get("/api/Devices/WithLocation")]
        Task<List<DeviceVm>> GetDevicesForALocation([Header("Authorization")] string token);

        /// <summary>
        /// The token comes first here and serialNumber second. Refit binds by name, not position,
        /// so the order does not change the route.
        /// </summary>
        [Get("/api/Devices/{serialNumber}")]
        Task<DeviceVm> GetDevice([Header("Authorization")] string token, string serialNumber);

        /// <summary>
        /// Returns VerifyDeviceVm, whose IsValid carries the outcome of the check.
        /// </summary>
        [Post("/api/Devices/Verify")]
        Task<VerifyDeviceVm> VerifyDeviceSerialNumberAndKey([Body] AddDeviceWizardViewModel device, [Header("Authorization")] string token);

        [Post("/api/Devices")]
        Task CreateDevice([Body] DeviceVm device, [Header("Authorization")] string token);

        [Put("/api/Devices")]
        Task EditDevice([Header("Authorization")] string token, [Body] DeviceVm device);

        [Delete("/api/Devices/{serialNumber}")]
        Task DeleteDevice([Header("Authorization")] string token, string serialNumber);

        [Put("/api/Devices/{serialNumber}/Reactivate")]
        Task ReactivateDevice(string serialNumber, [Header("Authorization")] string token);

        [Get("/api/Devices/Predecessors/{modelId}")]
        Task<List<PredecessorVm>> GetPredecessorCandidates(string modelId, [Header("Authorization")] string token);

        [Get("/api/Devices/{serialNumber}/Summary")]
        Task<List<ChannelDetailVm>> GetDeviceSummary(string serialNumber, [Header("Authorization")] string token);

        /// <summary>
        /// Returns a list of DeviceSummaryVm, while the call below with a serial number returns a
        /// single one.
        /// </summary>
        [Get("/api/DeviceData/Latest")]
        Task<List<DeviceSummaryVm>> GetAllLatestDeviceData([Header("Authorization")] string token);

        [Get("/api/DeviceData/Latest/{serialNumber}")]
        Task<DeviceSummaryVm> GetLatestDeviceData(string serialNumber, [Header("Authorization")] string token);

        /// <summary>
        /// Every argument except the token is routed, so serial ABC, channel 1 and 24 hours request
        /// /api/DeviceData/ABC/1/History/24.
        /// </summary>
        [Get("/api/DeviceData/{serialNumber}/{channel}/History/{hours}")]
        Task<List<DeviceDataVm>> GetDeviceDataHistory(string serialNumber, string channel, int hours, [Header("Authorization")] string token);

        [Get("/api/DeviceData/{serialNumber}/{channel}/Day")]
        Task<List<DeviceDataVm>> GetDeviceDay(string serialNumber, string channel, [Header("Authorization")] string token);

        [Get("/api/DeviceData/{serialNumber}/{channel}/Month")]
        Task<List<DeviceDataVm>> GetDeviceMonth(string serialNumber, string channel, [Header("Authorization")] string token);

        [Get("/api/DeviceData/{serialNumber}/{channel}/Year")]
        Task<List<DeviceDataVm>> GetDeviceYear(string serialNumber, string channel, [Header("Authorization")] string token);

        [Get("/api/DeviceSettings")]
        Task<List<DeviceSettingVm>> GetDeviceSettings([Header("Authorization")] string token);

        [Get("/api/DeviceSettings/{serialNumber}")]
        Task<List<DeviceSettingVm>> GetDeviceSettingsBySerialNumber(string serialNumber, [Header("Authorization")] string token);

        /// <summary>
        /// serialNumber stays in the path while the aliased paging values go to the query string,
        /// giving /api/DeviceAlarms/ABC?pageSize=20&amp;pageIndex=0.
        /// </summary>
        [Get("/api/DeviceAlarms/{serialNumber}")]
        Task<List<DeviceAlarmVm>> GetEventHistory(string serialNumber, [AliasAs("pageSize")] int pagesize, [AliasAs("pageIndex")] int index, [Header("Authorization")] string token);

        /// <summary>
        /// Sends the whole DeviceAlarmVm as the body, including Comments and CommentThread as they
        /// are set on the object.
        /// </summary>
        [Put("/api/DeviceAlarms")]
        Task UpdateDeviceAlarm([Body] DeviceAlarmVm alarm, [Header("Authorization")] string token);

        [Get("/api/DeviceAlarms/{serialNumber}/{channel}/Day")]
        Task<List<DeviceAlarmVm>> GetDeviceAlarm24HourFiltered(string serialNumber, string channel, [Header("Authorization")] string token);

        [Get("/api/DeviceAlarms/{serialNumber}/{channel}/Month")]
        Task<List<DeviceAlarmVm>> GetDeviceAlarm30DayFiltered(string serialNumber, string channel, [Header("Authorization")] string token);

        [Get("/api/DeviceAlarms/{serialNumber}/{channel}/Year")]
        Task<List<DeviceAlarmVm>> GetDeviceAlarm1YearFiltered(string serialNumber, string channel, [Header("Authorization")] string token);

        [Get("/api/Locations")]
        Task<List<LocationVm>> GetAllLocations([Header("Authorization")] string token);

        [Get("/api/Locations/Mine")]
        Task<List<LocationVm>> GetUsersLocation([Header("Authorization")] string token);

        [Get("/api/Locations/MineWithTransport")]
        Task<List<LocationVm>> GetCurrentUserLocationsWithTransport([Header("Authorization")] string token);

        [Get("/api/Locations/{id}")]
        Task<LocationVm> GetLocation(long id, [Header("Authorization")] string token);

        /// <summary>
        /// status is an int query parameter sent alongside the paging values.
        /// </summary>
        [Get("/api/Locations/WithDevices")]
        Task<List<LocationVm>> GetAllLocationsWithDevices(int pageSize, int pageIndex, int status, [Header("Authorization")] string token);

        [Post("/api/Locations")]
        Task AddNewLocation([Body] LocationVm location, [Header("Authorization")] string token);

        [Put("/api/Locations")]
        Task EditLocation([Body] LocationVm location, [Header("Authorization")] string token);

        [Delete("/api/Locations/{id}")]
        Task DeleteLocation(long id, [Header("Authorization")] string token);

        [Post("/api/Reports")]
        Task GenerateReport([Body] ReportRequestVm report, [Header("Authorization")] string token);

        [Get("/api/Trips")]
        Task<List<TripVm>> GetAllTrips([Header("Authorization")] string token);

        /// <summary>
        /// Returns TripDocVm, which carries URLs for upload data and events instead of the inline
        /// lists that TripVm holds.
        /// </summary>
        [Get("/api/Trips/Lite")]
        Task<List<TripDocVm>> GetAllTripsLite([Header("Authorization")] string token);

        /// <summary>
        /// Returns the readings as DeviceDataVm, the same shape the device history calls use.
        /// </summary>
        [Get("/api/Trips/{id}/CurveData/{sensor}")]
        Task<List<DeviceDataVm>> GetTripCurveData(string id, string sensor, [Header("Authorization")] string token);

        [Get("/api/Trips/{id}/Summary")]
        Task<TripSummaryVm> GetTripSummary(string id, [Header("Authorization")] string token);

        /// <summary>
        /// Uses POST with the whole TripVm as the body, not DELETE with an id in the path.
        /// </summary>
        [Post("/api/Trips/Delete")]
        Task DeleteTrip([Body] TripVm trip, [Header("Authorization")] string token);
    }
}
