/*
 * Data shapes that Newtonsoft.Json reads from and writes to the cloud's JSON, used as request
 * bodies and as results of the REST calls. Properties map to keys by their own names, matched
 * without regard to case, and JsonProperty covers the token reply's snake_case and dotted keys. A
 * missing key leaves a property at its default, such as 0 for an id or DateTime.MinValue for a
 * timestamp. An explicit null for a non-nullable value type makes deserialization throw, while the
 * nullable properties accept both a missing key and a null. The types are split over three
 * namespaces, and DeviceCloud.Domain here adds to the namespace that holds the enums.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.DeviceCloud.APIClient.Models
{
    /// <summary>
    /// expires_in is the token lifetime in seconds, so 3600 is one hour, and .expires is the
    /// absolute expiry time. Raw has no attribute, so it is filled only from a key named Raw in any
    /// casing.
    /// </summary>
    public class TokenVm
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("expires_in")] public long ExpiresIn { get; set; }
        [JsonProperty(".expires")] public DateTime ExpirationDateTime { get; set; }
        public string Raw { get; set; }
    }

    /// <summary>
    /// Shape of an error reply: error and error_description as the token endpoint sends them, plus
    /// ModelState keyed by field name with a list of messages per field. Any part is null when the
    /// reply lacks it.
    /// </summary>
    public class ApiError
    {
        [JsonProperty("error")] public string Error { get; set; }
        [JsonProperty("error_description")] public string ErrorDescription { get; set; }
        public Dictionary<string, List<string>> ModelState { get; set; }
    }

    /// <summary>
    /// One entry returned by GetPredecessorCandidates.
    /// </summary>
    public class PredecessorVm
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// Body of RequestPasswordReset, in which only the email is sent.
    /// </summary>
    public class PasswordResetVm { public string Email { get; set; } }
}

namespace DeviceCloud.Domain
{
    public class AccountVm
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public ServiceLevel ServiceLevel { get; set; }
        public bool IsSuspended { get; set; }
        public bool IsSMSEnabled { get; set; }
    }

    /// <summary>
    /// Body of the Verify call. The reply comes back as VerifyDeviceVm, with the same two fields
    /// plus IsValid.
    /// </summary>
    public class AddDeviceWizardViewModel
    {
        public string SerialNumber { get; set; }
        public string DeviceKey { get; set; }
    }

    /// <summary>
    /// One reading. Data is a plain double, so a value that DeviceDataVmFactory builds from 245
    /// tenths arrives as 24.5. Channel is text here, while DeviceSettingVm.Channel is an int.
    /// </summary>
    public class DeviceDataVm
    {
        public long AccountId { get; set; }
        public string SerialNumber { get; set; }
        public string Channel { get; set; }
        public DateTime Timestamp { get; set; }
        public double Data { get; set; }
    }

    public class DeviceDetailVm
    {
        public string SerialNumber { get; set; }
        public double Battery { get; set; }
        public double WifiStrength { get; set; }
    }

    public class ChannelDetailVm
    {
        public string Channel { get; set; }
        public string Reading { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class VerifyDeviceVm
    {
        public string SerialNumber { get; set; }
        public string DeviceKey { get; set; }
        public bool IsValid { get; set; }
    }

    /// <summary>
    /// Nullable members can be absent or null in the reply without failing. DeviceDetail,
    /// DeviceSettings, DeviceModel and DeviceSummary are nested objects that stay null when the
    /// reply omits them.
    /// </summary>
    public class DeviceVm
    {
        public long Id { get; set; }
        public long AccountId { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceKey { get; set; }
        public long? DeviceModelId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long? LocationId { get; set; }
        public int? Timezone { get; set; }
        public DateTime LastNistSync { get; set; }
        public string PredecessorSerialNumber { get; set; }
        public bool? IsActive { get; set; }
        public bool? HasLostConnectivity { get; set; }
        public DeviceDetailVm DeviceDetail { get; set; }
        public List<DeviceSettingVm> DeviceSettings { get; set; }
        public DeviceModelVm DeviceModel { get; set; }
        public string LocationName { get; set; }
        public string FirmwareVersion { get; set; }
        public int? Altitude { get; set; }
        public int? LoggingInterval { get; set; }
        public DeviceSummaryVm DeviceSummary { get; set; }
    }

    /// <summary>
    /// State of one channel inside DeviceSummaryVm.Channels. Reading is text, so any numeric use
    /// needs parsing by the caller.
    /// </summary>
    public class ChannelStateVm
    {
        public string Name { get; set; }
        public string Reading { get; set; }
        public DateTime Timestamp { get; set; }
        public AlarmState AlarmState { get; set; }
        public string DataType { get; set; }
        public string UnitLabel { get; set; }
    }

    /// <summary>
    /// Range for one channel inside a device model's catalog entry.
    /// </summary>
    public class ChannelSpecificationVm
    {
        public string ChannelName { get; set; }
        public string DataType { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
    }

    /// <summary>
    /// Per-channel limits and naming. Channel is a number here, unlike the string channel that the
    /// data and alarm models and routes use, so lookups between them need a conversion.
    /// </summary>
    public class DeviceSettingVm
    {
        public long Id { get; set; }
        public string SerialNumber { get; set; }
        public long AccountId { get; set; }
        public int Channel { get; set; }
        public string ChannelName { get; set; }
        public string Alias { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public bool SentToDevice { get; set; }
        public string DataType { get; set; }
        public bool? IsDeactivated { get; set; }
        public string UnitLabel { get; set; }
    }

    /// <summary>
    /// Latest state of a device, as returned by the Latest calls and nested in DeviceVm.
    /// FahrenheitOrCelsius is text, not the UnitOfMeasure enum.
    /// </summary>
    public class DeviceSummaryVm
    {
        public long Id { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceName { get; set; }
        public List<ChannelStateVm> Channels { get; set; }
        public double WifiStrength { get; set; }
        public double Battery { get; set; }
        public string LocationName { get; set; }
        public long LocationId { get; set; }
        public DateTime LastTimestamp { get; set; }
        public string FahrenheitOrCelsius { get; set; }
        public AlarmState DeviceAlarmState { get; set; }
    }

    public class DeviceModelVm
    {
        public long Id { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public int? DeviceType { get; set; }
        public double MaxBattery { get; set; }
        public double MinBattery { get; set; }
        public bool IsEthernetDevice { get; set; }
        public List<ChannelSpecificationVm> ChannelSpecifications { get; set; }
    }

    /// <summary>
    /// One alarm event. EventType is a plain int, while channel states use the AlarmState enum.
    /// </summary>
    public class DeviceAlarmVm
    {
        public long Id { get; set; }
        public long AccountId { get; set; }
        public string SerialNumber { get; set; }
        public string Channel { get; set; }
        public int EventType { get; set; }
        public DateTime Timestamp { get; set; }
        public string AlarmData { get; set; }
        public string Comments { get; set; }
        public string CommentThread { get; set; }
        public string DataType { get; set; }
        public string UnitLabel { get; set; }
        public UiType UiType { get; set; }
    }

    /// <summary>
    /// Body of GenerateReport, which returns no content, so the caller sees only success or an
    /// exception.
    /// </summary>
    public class ReportRequestVm
    {
        public string SerialNumber { get; set; }
        public string Channel { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Used both as the result and as the body of the user calls. Password and ConfirmPassword
    /// travel in the AddNewUser and EditUser bodies whenever they are set, and UserLocations and
    /// UserPreferences nest further models.
    /// </summary>
    public class UserVm
    {
        public long Id { get; set; }
        public long AccountId { get; set; }
        public string Email { get; set; }
        public bool IsAdmin { get; set; }
        public string UserName { get; set; }
        public bool IsSMSEnabled { get; set; }
        public bool IsPushEnabled { get; set; }
        public bool IsEmailEnabled { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public AccountVm Account { get; set; }
        public List<LocationVm> UserLocations { get; set; }
        public List<UserPreferenceVm> UserPreferences { get; set; }
    }

    public class UserPreferenceVm
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public string DataTypeName { get; set; }
        public string UnitName { get; set; }
        public string UnitLabel { get; set; }
        public int UoMId { get; set; }
    }

    /// <summary>
    /// LocationUsers is an IEnumerable, which Newtonsoft fills with a list when reading.
    /// ParentLocationId is non-nullable, so a reply without it gives 0.
    /// </summary>
    public class LocationVm
    {
        public long Id { get; set; }
        public long AccountId { get; set; }
        public IEnumerable<UserVm> LocationUsers { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public long ParentLocationId { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public List<DeviceVm> Devices { get; set; }
        public bool? IsActive { get; set; }
    }

    /// <summary>
    /// Limits recorded for one channel of a trip, keyed by the trip's string id in TripId.
    /// </summary>
    public class TripSettingVm
    {
        public long Id { get; set; }
        public string TripId { get; set; }
        public string ChannelName { get; set; }
        public string DataType { get; set; }
        public string UnitLabel { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
    }

    /// <summary>
    /// Full trip, with its uploaded readings and events inline. DeleteTrip posts this whole object
    /// as the body.
    /// </summary>
    public class TripVm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long DeviceModelId { get; set; }
        public long LocationId { get; set; }
        public long AccountId { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int LoggingInterval { get; set; }
        public bool IsDeleted { get; set; }
        public List<TripSettingVm> TripSettings { get; set; }
        public List<DeviceDataVm> TripUploadData { get; set; }
        public bool IsAlarmEnabled { get; set; }
        public List<DeviceAlarmVm> TripUploadEvents { get; set; }
        public bool IsAlarmWrapped { get; set; }
    }

    /// <summary>
    /// Lighter trip returned by GetAllTripsLite. It has the same fields as TripVm except that the
    /// readings and events come as URLs instead of lists.
    /// </summary>
    public class TripDocVm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long DeviceModelId { get; set; }
        public long LocationId { get; set; }
        public long AccountId { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int LoggingInterval { get; set; }
        public bool IsDeleted { get; set; }
        public List<TripSettingVm> TripSettings { get; set; }
        public bool IsAlarmEnabled { get; set; }
        public bool IsAlarmWrapped { get; set; }
        public string TripUploadDataUrl { get; set; }
        public string TripUploadEventsUrl { get; set; }
    }

    /// <summary>
    /// Counts for one trip from GetTripSummary, without the data itself.
    /// </summary>
    public class TripSummaryVm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int DataPointCount { get; set; }
        public int AlarmEventCount { get; set; }
    }
}

namespace DeviceCloud.Web.API.Models
{
    /// <summary>
    /// Body of RegisterNewAccount, which is sent without a token. The Is flags are plain bools, so
    /// any the caller leaves unset are false.
    /// </summary>
    public class RegisterViewModel
    {
        public string CompanyName { get; set; }
        public string ConfirmPassword { get; set; }
        public string CountryCode { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsAnnualSubscription { get; set; }
        public bool IsEmailEnabled { get; set; }
        public bool IsPushEnabled { get; set; }
        public bool IsSMSEnabled { get; set; }
        public bool IsTorbeRenEnabled { get; set; }
        public bool IsUserEmailEnabled { get; set; }
        public bool IsUserPushEnabled { get; set; }
        public bool IsUserSmsEnabled { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public string PhoneNumber { get; set; }
        public string UserName { get; set; }
    }
}
