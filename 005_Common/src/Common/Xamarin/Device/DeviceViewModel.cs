/*
 * Defines the logging-interval choices and the bindable view model for one monitored device in the
 * UI. LoggingIntervalUtilities keeps a four-item option list whose positions 0 to 3 line up with
 * the LoggingInterval values, and converts between a selection and the enum. DeviceViewModel
 * stores device fields with change notification and derives display text, glyph strings and
 * colours from its DeviceSummary, DeviceSettings and DeviceModel. Most derived getters read
 * DeviceSummary directly, so it needs to be set. The wifi icon and colour are stored rather than
 * computed: the DeviceSummary and IsEthernetOnline setters recompute them, so DeviceModel should
 * be set before either.
 */
using DeviceCloud.Domain;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Device.Model;
using Common.Xamarin.Device.Setting;
using Common.Xamarin.Device.Summary;
using Common.Xamarin.TimeZone;
using Common.Xamarin.Utils;
using System;
using System.Collections.Generic;

namespace Common.Xamarin.Device
{
    /// <summary>
    /// The member order matches the option-list positions used below: Five is index 0 and Thirty is
    /// index 3.
    /// </summary>
    public enum LoggingInterval { Five, Ten, Fifteen, Thirty }

    public static class LoggingIntervalUtilities
    {
        /// <summary>
        /// Builds a fresh list on each read, with nothing selected, so callers can change Selected
        /// without affecting other lists.
        /// </summary>
        public static List<SelectableItem> LoggingIntervalOptions
        {
            get
            {
                return new List<SelectableItem> {
                    new SelectableItem("5 Minutes", false),
                    new SelectableItem("10 Minutes", false),
                    new SelectableItem("15 Minutes", false),
                    new SelectableItem("30 Minutes", false)
                };
            }
        }

        /// <summary>
        /// Returns a new option list with only the entry for the given interval selected; for
        /// example, Ten gives index 1 selected.
        /// </summary>
        public static List<SelectableItem> AvailableLoggingIntervals(LoggingInterval interval)
        {
            List<SelectableItem> options = LoggingIntervalOptions;
            SelectLoggingInterval(options, interval);
            return options;
        }

        /// <summary>
        /// Clears every item, then selects the entry at the position for the interval. The options
        /// list needs at least four items in the order of LoggingIntervalOptions. An interval
        /// outside the four values leaves everything unselected.
        /// </summary>
        public static void SelectLoggingInterval(List<SelectableItem> options, LoggingInterval interval)
        {
            foreach (SelectableItem item in options)
            {
                item.Selected = false;
            }
            switch (interval)
            {
                case LoggingInterval.Five: options[0].Selected = true; break;
                case LoggingInterval.Ten: options[1].Selected = true; break;
                case LoggingInterval.Fifteen: options[2].Selected = true; break;
                case LoggingInterval.Thirty: options[3].Selected = true; break;
                default: return;
            }
        }

        /// <summary>
        /// Checks positions in index order, so if several items are selected the lowest index wins;
        /// with none selected it falls back to Five. Example: after SelectLoggingInterval(options,
        /// Thirty), only index 3 is selected and Thirty is returned.
        /// </summary>
        public static LoggingInterval GetIntervalForSelection(List<SelectableItem> options)
        {
            if (options[0].Selected)
                return LoggingInterval.Five;
            else if (options[1].Selected)
                return LoggingInterval.Ten;
            else if (options[2].Selected)
                return LoggingInterval.Fifteen;
            else if (options[3].Selected)
                return LoggingInterval.Thirty;
            else return LoggingInterval.Five;
        }
    }

    /// <summary>
    /// Change notification goes through the SetProperty and RaisePropertyChanged members inherited
    /// from BaseViewModel.
    /// </summary>
    public class DeviceViewModel : BaseViewModel
    {
        public const int LengthOfSerialNumber = 9;
        public const int LengthOfDeviceKey = 9;

        #region Getters

        /// <summary>
        /// Returns the Unicode for the correct icon for this devices alarm state
        /// Ethernet devices return the ethernet icon
        /// </summary>
        public string AlarmStateIcon
        {
            get
            {
                if (IsEthernetDevice)
                {
                    return "\uF6FF";
                }

                // Non-ethernet devices take the glyph from the alarm state's GetIconForState
                // extension, which requires DeviceSummary to be set.
                return DeviceSummary.DeviceAlarmState.GetIconForState();
            }
        }

        /// <summary>
        /// Ethernet devices not heard within the window are shown in gray instead of the alarm
        /// state's own colour; every other case uses GetColorForState.
        /// </summary>
        public Color AlarmStateColor
        {
            get
            {
                if(IsEthernetDevice && DeviceSummary.DeviceAlarmState == AlarmState.NOT_HEARD_IN_WINDOW)
                {
                    return Color.Gray;
                }

                return DeviceSummary.DeviceAlarmState.GetColorForState();
            }
        }

        /// <summary>
        /// In the NORMAL state the text is a signal glyph and label followed by a battery glyph and
        /// percent; in any other state it is an alarm description.
        /// </summary>
        public string AlarmDescription
        {
            get
            {
                if (DeviceSummary.DeviceAlarmState == AlarmState.NORMAL)
                {

                    string signalIcon = "\uF695";
                    string signalText = string.Format("{0}%", DeviceSummary.WifiStrength);

                    if (IsEthernetDevice)
                    {
                        signalIcon = "\uF6FF";
                        signalText = "Ethernet";
                    }
                    else
                    {
                        // Wifi glyph bands are quarters: 1 to under 25, 25 to under 50, 50 to
                        // under 75, and 75 up. Anything below 1 keeps the default glyph. These cut
                        // points differ from those in SetWifiIconUnicode.
                        double wifiStrength = DeviceSummary.WifiStrength;
                        if (wifiStrength >= 1 && wifiStrength < 25)
                        {
                            signalIcon = "\uF691";
                        }
                        else if (wifiStrength >= 25 && wifiStrength < 50)
                        {
                            signalIcon = "\uF692";
                        }
                        else if (wifiStrength >= 50 && wifiStrength < 75)
                        {
                            signalIcon = "\uF693";
                        }
                        else if (wifiStrength >= 75)
                        {
                            signalIcon = "\uF012";
                        }
                    }

                    // Battery bands are the same quarters, again with anything below 1 keeping the
                    // default glyph. They differ from the 30/60/90 cut points of
                    // BatteryIconUnicode.
                    string batteryIcon = "\uF244";
                    double batteryPercent = DeviceSummary.Battery;

                    if (batteryPercent >= 1 && batteryPercent < 25)
                    {
                        batteryIcon = "\uF243";
                    }
                    else if (batteryPercent >= 25 && batteryPercent < 50)
                    {
                        batteryIcon = "\uF242";
                    }
                    else if (batteryPercent >= 50 && batteryPercent < 75)
                    {
                        batteryIcon = "\uF241";
                    }
                    else if (batteryPercent >= 75)
                    {
                        batteryIcon = "\uF240";
                    }

                    // Example: wifi 60 and battery 20 give the 50-to-75 signal glyph and "60%",
                    // then two spaces, then the 1-to-25 battery glyph and "20%".
                    return string.Format("{0} {1}  {2} {3}%", signalIcon, signalText, batteryIcon, DeviceSummary.Battery);
                }

                // Ethernet devices not heard in the window get a fixed label, matching the gray
                // colour in AlarmStateColor.
                if (IsEthernetDevice && DeviceSummary.DeviceAlarmState == AlarmState.NOT_HEARD_IN_WINDOW)
                {
                    return "Ethernet Connected Device";
                }

                return DeviceSummary.DeviceAlarmState.GetAlarmDescription();
            }
        }

        public string DeviceInfo
        {
            get
            {
                // Uses the summary's LocationName, not this model's own LocationName property, and
                // leaves the location part out when it is null or empty.
                if( string.IsNullOrEmpty(DeviceSummary.LocationName) )
                {
                    return "\uF02B " + SerialNumber;
                }
                return "\uF02B " + SerialNumber + "  \uF601 " + DeviceSummary.LocationName;
            }
        }

        /// <summary>
        /// The channel name comes from DeviceSettings, while the reading and colour come from
        /// DeviceSummary.Channels, so both lists are read at the same index.
        /// </summary>
        public string ChannelOneName
        {
            get
            {
                return ChannelName(DeviceSettings[0].DataType);
            }
        }

        public string ChannelOneReading
        {
            get
            {
                // A "--" reading is passed through without a unit label.
                if (DeviceSummary.Channels[0].Reading == "--")
                {
                    return "--";
                }
                return string.Format("{0:#.00} {1}", DeviceSummary.Channels[0].Reading, DeviceSummary.Channels[0].UnitLabel);
            }
        }

        public Color ChannelOneColor
        {
            get
            {
                // Only a NORMAL channel state is green; every other state is red.
                if (DeviceSummary.Channels[0].AlarmState == AlarmState.NORMAL)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public string ChannelTwoName
        {
            get
            {
                // The second and third channel slots depend on the settings count, not the channel
                // count. With too few settings they return empty text and white, which leaves a
                // blank slot.
                if (DeviceSettings.Count < 2)
                {
                    return "";
                }
                return ChannelName(DeviceSettings[1].DataType);
            }
        }

        public string ChannelTwoReading
        {
            get
            {
                if (DeviceSettings.Count < 2)
                {
                    return "";
                }
                else if (DeviceSummary.Channels[1].Reading == "--")
                {
                    return "--";
                }

                return string.Format("{0:#.00} {1}", DeviceSummary.Channels[1].Reading, DeviceSummary.Channels[1].UnitLabel);
            }
        }

        public Color ChannelTwoColor
        {
            get
            {
                if (DeviceSettings.Count < 2)
                {
                    return Color.White;
                }
                else if (DeviceSummary.Channels[1].AlarmState == AlarmState.NORMAL)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public string ChannelThreeName
        {
            get
            {
                if (DeviceSettings.Count < 3)
                {
                    return "";
                }
                return ChannelName(DeviceSettings[2].DataType);
            }
        }

        public string ChannelThreeReading
        {
            get
            {
                if (DeviceSettings.Count < 3)
                {
                    return "";
                }
                else if (DeviceSummary.Channels[2].Reading == "--")
                {
                    return "--";
                }

                return string.Format("{0:#.00} {1}", DeviceSummary.Channels[2].Reading, DeviceSummary.Channels[2].UnitLabel);
            }
        }

        public Color ChannelThreeColor
        {
            get
            {
                if (DeviceSettings.Count < 3)
                {
                    return Color.White;
                }
                else if (DeviceSummary.Channels[2].AlarmState == AlarmState.NORMAL)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        /// <summary>
        /// Stored rather than computed. SetWifiColor writes it, and the default gray stays until a
        /// summary or an ethernet status is assigned.
        /// </summary>
        private Color _wifiIconColor = Color.Gray;
        public Color WifiIconColor
        {
            get
            {
                return _wifiIconColor;
            }
            set
            {
                SetProperty(ref _wifiIconColor, value);
            }
        }

        /// <summary>
        /// Stored glyph written by SetWifiIconUnicode; the initial value stays until DeviceSummary
        /// or IsEthernetOnline is set.
        /// </summary>
        private string _wifiIcon = "\uF1EB";
        public string WifiIconUnicode
        {
            get
            {
                return _wifiIcon;
            }
            set
            {
                SetProperty(ref _wifiIcon, value);
            }
        }

        public string BatteryIconUnicode
        {
            get
            {
                // Bands: 0 or below, above 0 to 30, above 30 to 60, above 60 to 90, and above 90.
                // For example, 45 falls in the above-30-to-60 band.
                double battery = DeviceSummary.Battery;
                if (battery <= 0)
                {
                    return "\uF377";
                }
                else if (battery > 0 && battery <= 30)
                {
                    return "\uF243";
                }
                else if (battery > 30 && battery <= 60)
                {
                    return "\uF242";
                }
                else if (battery > 60 && battery <= 90)
                {
                    return "\uF241";
                }
                else
                {
                    return "\uF240";
                }
            }
        }

        public Color BatteryColor
        {
            get
            {
                // Colour bands: 25 or below is red, above 25 to 45 is orange, and above 45 is
                // green; for example, 30 is orange.
                double battery = DeviceSummary.Battery;
                if (battery <= 25)
                {
                    return Color.Red;
                }
                else if (battery > 25 && battery <= 45)
                {
                    return Color.Orange;
                }
                else
                {
                    return Color.Green;
                }
            }
        }

        public bool CanConfigureAltitude
        {
            get
            {
                // True when any setting's DataType is exactly "Pressure"; a null settings
                // collection gives false. Because this value is computed, the DeviceSettings
                // setter raises its change notification.
                return DeviceSettings?.Any((deviceSetting) => deviceSetting.DataType == "Pressure") ?? false;
            }
        }

        #endregion

        #region Setters

        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                SetProperty(ref _serialNumber, value);
            }
        }

        private string _deviceKey;
        public string DeviceKey
        {
            get { return _deviceKey; }
            set
            {
                SetProperty(ref _deviceKey, value);
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                SetProperty(ref _description, value);
            }
        }

        private string _locationName;
        public string LocationName
        {
            get { return _locationName; }
            set
            {
                SetProperty(ref _locationName, value);
            }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                SetProperty(ref _isActive, value);
            }
        }

        private int _timeZone;
        public int TimeZone
        {
            get { return _timeZone; }
            set
            {
               SetProperty(ref _timeZone, value);
                // TimeZoneString is derived from TimeZone, so bindings to it are also told to
                // refresh.
                RaisePropertyChanged("TimeZoneString");
            }
        }

        public string TimeZoneString
        {
            get
            {
                // TimeZone is used directly to look up DeviceCloudTimeZone.TimeZones, so it must
                // be an entry the table holds.
                return DeviceCloudTimeZone.TimeZones[TimeZone];
            }
        }


        private DeviceModelViewModel _deviceModel;
        public DeviceModelViewModel DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                SetProperty(ref _deviceModel, value);
                // Keeps DeviceModelId in step with the model, using 0 when the model is cleared.
                // Assigning DeviceModelId on its own does not change DeviceModel.
                DeviceModelId = value?.Id ?? 0;
            }
        }

        public long AccountId { get; set; }

        public long DeviceModelId { get; set; }

        public bool IsEthernetDevice
        {
            get {
                // Without a model, the device is treated as a wifi device.
                if (DeviceModel == null)
                {
                    return false;
                }
                return DeviceModel.IsEthernetDevice;
            }
        }

        private bool _isEthernetOnline = true;
        public bool IsEthernetOnline
        {
            get { return _isEthernetOnline; }
            set
            {
                // A change in ethernet status redraws the wifi icon and colour. For a non-ethernet
                // device this reads DeviceSummary, so the summary must already be set.
                SetProperty(ref _isEthernetOnline, value);
                SetWifiIconUnicode();
                SetWifiColor();
            }
        }

        private string _ethernetUptimeFull = "Uptime Unavailable";
        public string EthernetUptimeFull
        {
            get { return _ethernetUptimeFull; }
            set
            {
                SetProperty(ref _ethernetUptimeFull, value);
            }
        }

        private string _ethernetUptimeShort = "--";
        public string EthernetUptimeShort
        {
            get { return _ethernetUptimeShort; }
            set
            {
                SetProperty(ref _ethernetUptimeShort, value);
            }
        }

        private string _ethernetIPAddress = "--";
        public string EthernetIPAddress
        {
            get { return _ethernetIPAddress; }
            set
            {
                SetProperty(ref _ethernetIPAddress, value);
            }
        }

        private string _ethernetMACAddress = "--";
        public string EthernetMACAddress
        {
            get { return _ethernetMACAddress; }
            set
            {
                SetProperty(ref _ethernetMACAddress, value);
            }
        }

        public long? LocationId { get; set; }

        public DateTime LastNistSync { get; set; }

        public string PredecessorSerialNumber { get; set; }

        public bool HasLostConnectivity { get; set; }

        public DeviceDetailVm DeviceDetail { get; set; }

        public string FirmwareVersion { get; set; }

        public long Id { get; set; }

        private DeviceSummaryViewModel _deviceSummary;
        public DeviceSummaryViewModel DeviceSummary
        {
            get { return _deviceSummary; }
            set {
                // A null summary is ignored and the previous one is kept, so once a summary has
                // been set, the derived getters never see null.
                if(value == null)
                {
                    return;
                }
                SetProperty(ref _deviceSummary, value);
                // The wifi icon and colour depend on the new summary and on IsEthernetDevice,
                // which is why DeviceModel needs to be assigned first.
                SetWifiIconUnicode();
                SetWifiColor();
            }
        }

        private ObservableCollection<DeviceSettingViewModel> _deviceSettings;
        public ObservableCollection<DeviceSettingViewModel> DeviceSettings
        {
            get { return _deviceSettings; }
            set {
                SetProperty(ref _deviceSettings, value);
                RaisePropertyChanged("CanConfigureAltitude");
            }
        }

        private LoggingInterval _loggingInterval;
        public LoggingInterval LoggingInterval {
            get
            {
                return _loggingInterval;
            }
            set
            {
                SetProperty(ref _loggingInterval, value);
            }
        }

        private int? _altitude;
        public int? Altitude
        {
            get
            {
                return _altitude;
            }
            set
            {
                SetProperty(ref _altitude, value);
            }
        }

        #endregion

        public DeviceViewModel()
        {
            // Starts with an empty collection so the count checks in the channel getters and the
            // Add calls in ShallowClone have a collection to work on.
            _deviceSettings = new ObservableCollection<DeviceSettingViewModel>();
        }

        /// <summary>
        /// Copies fields into a new instance. DeviceModel and DeviceDetail are assigned as they
        /// are, while DeviceSummary and each setting go through their Clone methods. The assignment
        /// order follows the setters' needs: DeviceModel before DeviceSummary, and DeviceSummary
        /// before IsEthernetOnline. The DeviceModel setter runs after DeviceModelId is copied, so
        /// the clone's DeviceModelId ends up as the model's Id, or 0 when there is no model.
        /// </summary>
        public DeviceViewModel ShallowClone()
        {
            DeviceViewModel newModel = new DeviceViewModel();
            newModel.AccountId = this.AccountId;
            newModel.DeviceModelId = this.DeviceModelId;
            newModel.LocationId = this.LocationId;
            newModel.LastNistSync = this.LastNistSync;
            newModel.PredecessorSerialNumber = this.PredecessorSerialNumber;
            newModel.HasLostConnectivity = this.HasLostConnectivity;
            newModel.DeviceDetail = this.DeviceDetail;
            newModel.FirmwareVersion = this.FirmwareVersion;
            newModel.Id = this.Id;
            newModel.SerialNumber = this.SerialNumber;
            newModel.DeviceKey = this.DeviceKey;
            newModel.Name = this.Name;
            newModel.Description = this.Description;
            newModel.LocationName = this.LocationName;
            newModel.IsActive = this.IsActive;
            newModel.TimeZone = this.TimeZone;
            newModel.DeviceModel = this.DeviceModel;
            // The source must have a summary.
            newModel.DeviceSummary = this.DeviceSummary.Clone();
            newModel.LoggingInterval = this.LoggingInterval;
            newModel.Altitude = this.Altitude;
            newModel.IsEthernetOnline = this.IsEthernetOnline;
            newModel.EthernetIPAddress = this.EthernetIPAddress;
            newModel.EthernetMACAddress = this.EthernetMACAddress;
            newModel.EthernetUptimeFull = this.EthernetUptimeFull;
            newModel.EthernetUptimeShort = this.EthernetUptimeShort;

            // Settings are added to the collection the constructor created, one clone per source
            // setting, in the same order.
            foreach (var setting in DeviceSettings) {
                newModel.DeviceSettings.Add(setting.Clone());
            }

            return newModel;
        }

        /// <summary>
        /// Any data type containing "%CO" (case-sensitive), such as "%CO2", is shown as "Carbon
        /// Dioxide"; other names pass through unchanged.
        /// </summary>
        private string ChannelName(string name)
        {
            if (name.Contains("%CO"))
            {
                return "Carbon Dioxide";
            }
            return name;
        }

        /// <summary>
        /// Only settings flagged as temperature are toggled; the others keep their units.
        /// </summary>
        public void FlipSettingTemperatureUOM()
        {
            foreach (var setting in DeviceSettings)
            {
                if (setting.isTemperature)
                {
                    setting.FlipTemperatureUOM();
                }
            }
        }

        /// <summary>
        /// Converts each temperature setting to "°C" through its ConvertUnits method and leaves the
        /// other settings alone.
        /// </summary>
        public void ForceSettingTemperatureToCelcius()
        {
            foreach (var setting in DeviceSettings)
            {
                if (setting.isTemperature)
                {
                    setting.ConvertUnits("°C");
                }
            }
        }

        private void SetWifiIconUnicode()
        {
            // Ethernet devices choose between an online glyph and an offline glyph and skip the
            // wifi bands.
            if(IsEthernetDevice)
            {
                //will set to either ethernet connected or offline
                WifiIconUnicode = IsEthernetOnline ? "\uF6FF" : "\uF071";
                return;
            }

            double wifi = DeviceSummary.WifiStrength;

            // Wifi bands: 0 or below, above 0 to 20, above 20 to 40, above 40 to 85, and above 85.
            // For example, 30 selects the above-20-to-40 glyph.
            if (wifi <= 0)
            {
                WifiIconUnicode = "\uF695";
            }
            else if (wifi > 0 && wifi <= 20)
            {
                WifiIconUnicode = "\uF68D";
            }
            else if (wifi > 20 && wifi <= 40)
            {
                WifiIconUnicode = "\uF68E";
            }
            else if (wifi > 40 && wifi <= 85)
            {
                WifiIconUnicode = "\uF68F";
            }
            else
            {
                WifiIconUnicode = "\uF012";
            }
        }

        private void SetWifiColor()
        {

            // Ethernet colour follows connection status only: green when online, red when offline.
            if (IsEthernetDevice)
            {
                WifiIconColor = IsEthernetOnline ? Color.Green : Color.Red;
                return;
            }

            double wifi = DeviceSummary.WifiStrength;
            // Same cut points as BatteryColor: 25 or below is red, above 25 to 45 is orange, and
            // above 45 is green.
            if (wifi <= 25)
            {
                WifiIconColor = Color.Red;
            }
            else if (wifi > 25 && wifi <= 45)
            {
                WifiIconColor = Color.Orange;
            }
            else
            {
                WifiIconColor = Color.Green;
            }
        }

    }
}
