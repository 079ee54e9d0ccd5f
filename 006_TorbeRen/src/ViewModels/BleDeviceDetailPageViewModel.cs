/*
 * Drives the configuration page for one selected logger through a
 * TraceableDeviceCommunicationController built in the constructor. OnNavigatedTo subscribes to the
 * controller's two events, reads identity and live values, then requests the configuration. The
 * answer comes later through DeviceConfigurationUpdate or CommunicationError, whose handlers work
 * on the main thread, refresh the bound characteristic and status texts, and clear
 * UpdatingConfiguration. SaveConfiguration writes the edited characteristic back, and the unit
 * commands convert channel two's limits in place. Disconnect removes the subscriptions and closes
 * the connection.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Bluetooth.Xamarin.Controllers;
using Common.Bluetooth.Xamarin.Models;
using Common.Bluetooth.Xamarin.Services;
using Common.Bluetooth.Xamarin.Utils;
using Common.Bluetooth.Xamarin.ViewModels;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;
using Xamarin.Forms;

namespace TorbeRen.ViewModels
{
    /// <summary>
    /// A connected logger in Config mode: its identity and live values, and its configuration,
    /// which the page edits through ConfigInfoCharacteristic and saves back to the logger.
    /// </summary>
    public class BleDeviceDetailPageViewModel : BaseViewModel
    {
        /// <summary>
        /// In this class it is used only to close the connection; reads and writes go through
        /// Controller.
        /// </summary>
        private readonly BluetoothService _bluetoothService;
        /// <summary>
        /// Each device value reads "n/a" until ShowDeviceInformation fills it from the controller.
        /// </summary>
        private string _serialNumber = "n/a";
        private string _batteryLevel = "n/a";
        private string _temperature = "n/a";
        private string _humidity = "n/a";
        private bool _updatingConfiguration;
        private bool _delayedStartVisible;
        /// <summary>
        /// The status starts as the reading message because OnNavigatedTo begins with a read;
        /// SetStatus replaces all three texts together.
        /// </summary>
        private string _statusType = "Info";
        private string _statusTitle = "Reading Device";
        private string _statusMessage = "Reading the configuration from the device.";

        public BleDeviceDetailPageViewModel(BluetoothService bluetoothService, BlePeripheralViewModel selectedPeripheral)
        {
            _bluetoothService = bluetoothService;
            SelectedBlePeripheral = selectedPeripheral;
            Title = "Configure Datalogger";
            // Every read, write and event of the page goes through this controller, which is built
            // from the same peripheral and service.
            Controller = new TraceableDeviceCommunicationController(selectedPeripheral, bluetoothService);

            // Both unit commands go through SelectUnit, which does nothing until a configuration
            // characteristic exists.
            FahrenheitSelectedCommand = new Command(() => SelectUnit(UnitOfMeasure.Fahrenheit));
            CelsiusSelectedCommand = new Command(() => SelectUnit(UnitOfMeasure.Celsius));
            DisconnectCommand = new Command(Disconnect);
        }

        public BlePeripheralViewModel SelectedBlePeripheral { get; }

        public TraceableDeviceCommunicationController Controller { get; }

        /// <summary>
        /// Computed on each read, so bindings see a newly read configuration only when
        /// PropertyChanged is raised for this name.
        /// </summary>
        public BleGattCharacteristicViewModel ConfigInfoCharacteristic => Controller.ConfigInfoCharacteristic;

        /// <summary>
        /// Null while the controller has no specification.
        /// </summary>
        public string ModelDescription => Controller.Specification?.ModelDescription;

        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }

        public string BatteryLevel { get => _batteryLevel; set => SetProperty(ref _batteryLevel, value); }

        public string Temperature { get => _temperature; set => SetProperty(ref _temperature, value); }

        public string Humidity { get => _humidity; set => SetProperty(ref _humidity, value); }

        /// <summary>True while the configuration is read or saved; saving is refused meanwhile.</summary>
        public bool UpdatingConfiguration { get => _updatingConfiguration; set => SetProperty(ref _updatingConfiguration, value); }

        public bool DelayedStartVisible { get => _delayedStartVisible; set => SetProperty(ref _delayedStartVisible, value); }

        public string StatusType { get => _statusType; set => SetProperty(ref _statusType, value); }

        public string StatusTitle { get => _statusTitle; set => SetProperty(ref _statusTitle, value); }

        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

        public ICommand FahrenheitSelectedCommand { get; }

        public ICommand CelsiusSelectedCommand { get; }

        public ICommand DisconnectCommand { get; }

        /// <summary>
        /// Reads the logger's identity and live values, then asks for its configuration; the
        /// answer arrives as DeviceConfigurationUpdate.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // The handlers are attached before any read, so an early answer or error reaches this
            // view model.
            Controller.CommunicationError += Controller_CommunicationError;
            Controller.DeviceConfigurationUpdate += Controller_DeviceConfigurationUpdate;
            // Set here but cleared only by the two event handlers, because the configuration
            // arrives through an event rather than as this method's result.
            UpdatingConfiguration = true;
            // The loading dialog closes when ReadCurrentDeviceConfiguration returns, not when the
            // configuration event fires.
            using (App.SharedDialogs.Loading("Reading Device"))
            {
                Controller.SuscribeToBluetoothNotifications();
                await Controller.ReadDeviceInformation();
                // Shows identity values now; the configuration handler shows them again once the
                // configuration is read.
                ShowDeviceInformation();
                await Controller.ReadCurrentDeviceConfiguration(true);
            }
        }

        /// <summary>Writes the edited configuration to the logger and shows how it went.</summary>
        public async void SaveConfiguration()
        {
            UpdatingConfiguration = true;
            using (App.SharedDialogs.Loading("Saving Configuration"))
            {
                await Controller.SaveDeviceConfiguration();
            }
            // The status changes only on success; otherwise it stays as it was unless
            // CommunicationError sets an error.
            if (Controller.ConfigurationSavedSuccessfully)
            {
                SetStatus("Info", "Configuration Saved", "The configuration was saved to the device.");
            }
            // Cleared after the write whatever its outcome.
            UpdatingConfiguration = false;
        }

        private void ShowDeviceInformation()
        {
            SerialNumber = Controller.SerialNumber;
            BatteryLevel = Controller.BatteryLevel;
            Temperature = Controller.Temperature;
            // Humidity is shown only when the specification says the model has it; with no
            // specification it reads "n/a".
            Humidity = Controller.Specification != null && Controller.Specification.IncludesHunidity ? Controller.Humidity : "n/a";
        }

        private void Controller_DeviceConfigurationUpdate()
        {
            // Bound properties are set through the main thread, whatever thread raises the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                // ConfigInfoCharacteristic only passes through to the controller, so its change
                // must be announced by hand for bindings to pick up the new configuration.
                RaisePropertyChanged(nameof(ConfigInfoCharacteristic));
                // The delayed-start section follows the setting as read from the logger.
                DelayedStartVisible = ConfigInfoCharacteristic.DelayedStartSelected;
                ShowDeviceInformation();
                SetStatus("Info", "Configuration Read", "Change the settings and tap Save to update the device.");
                UpdatingConfiguration = false;
            });
        }

        private void Controller_CommunicationError(string title, string message)
        {
            // An error ends any read or save in progress and shows its title and message.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetStatus("Error", title, message);
                UpdatingConfiguration = false;
            });
        }

        private void SetStatus(string type, string title, string message)
        {
            StatusType = type;
            StatusTitle = title;
            StatusMessage = message;
        }

        /// <summary>
        /// Switches channel two's unit; its limits, entered in the old unit, are converted so they
        /// stay the same temperatures. Choosing the unit already shown changes nothing.
        /// </summary>
        private void SelectUnit(UnitOfMeasure unit)
        {
            // Null until the configuration has been read, and then the unit commands do nothing.
            var characteristic = ConfigInfoCharacteristic;
            if (characteristic == null)
            {
                return;
            }
            var toFahrenheit = unit == UnitOfMeasure.Fahrenheit;
            // Limits are converted only when the unit really changes, so tapping the unit already
            // chosen does not convert them a second time.
            if (characteristic.UnitPreferenceValue != unit)
            {
                characteristic.CH2Low = Convert(characteristic.CH2Low, toFahrenheit);
                characteristic.CH2High = Convert(characteristic.CH2High, toFahrenheit);
                characteristic.UnitPreferenceValue = unit;
            }
            // The two flags and the unit label are set even when the unit did not change, so they
            // always match the chosen unit.
            characteristic.FahrenheitSelected = toFahrenheit;
            characteristic.CelsiusSelected = !toFahrenheit;
            characteristic.CH2UnitOfMeasure = toFahrenheit ? "°F" : "°C";
            // Refreshes the shown temperature from the controller after the unit change.
            Temperature = Controller.Temperature;
        }

        private static AlarmReading Convert(AlarmReading reading, bool toFahrenheit)
        {
            // A missing limit, or one whose text does not parse as a number in the current
            // culture, is returned unchanged.
            if (reading == null || !float.TryParse(reading.Value, out var value))
            {
                return reading;
            }
            var converted = toFahrenheit ? UnitConverters.BLEConvertToFahrenheit(value) : UnitConverters.BLEConvertToCelsius(value);
            // A new AlarmReading replaces the old one, its text being the converted float in
            // default formatting.
            return new AlarmReading($"{converted}");
        }

        private void Disconnect()
        {
            // Removing the handlers first stops events reaching this view model after
            // disconnecting and lets a later OnNavigatedTo subscribe without doubling them.
            Controller.CommunicationError -= Controller_CommunicationError;
            Controller.DeviceConfigurationUpdate -= Controller_DeviceConfigurationUpdate;
            Controller.UnsuscribeFromBluetoothNotifications();
            // The close runs on a pool thread and is not awaited, so Disconnect returns before the
            // connection is closed.
            Task.Run(async () => await _bluetoothService.CloseConnection());
        }
    }
}
