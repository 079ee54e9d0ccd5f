/*
 * Wraps a ble.net adapter for scanning, connecting, and reading, writing and subscribing to GATT
 * characteristics. Results and errors go out through Xamarin.Forms MessagingCenter under the
 * StandardSender name. StartScan checks location permission on Android, cancels any earlier scan,
 * and then fills a fresh collection on the main thread with peripherals whose advertised name
 * starts with "CC". OpenConnection stores the connection in GattServer, which every read, write
 * and notify method uses, so a connection must be open before those calls.
 */
using Acr.UserDialogs;
using Common.Bluetooth.Util;
using Common.Bluetooth.Xamarin.ViewModels;
using Common.Xamarin;
using nexus.core;
using nexus.core.logging;
using nexus.protocols.ble;
using nexus.protocols.ble.scan;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Bluetooth.Xamarin.Services
{
    public class BluetoothService
    {
        /// <summary>
        /// These sender and message names are passed to MessagingCenter.Send, so subscribers must
        /// use the same strings to receive found devices and errors.
        /// </summary>
        public static string StandardSender = "BleService";
        public static string TraceableDeviceFound = "DeviceFound";
        public static string ServiceError = "Error";
        public static string BluetoothError = "BleError";
        private ObservableCollection<BlePeripheralViewModel> _foundDevices;
        /// <summary>
        /// A new source is created for each scan and cancelled by StopScan; its timeout also ends
        /// the scan after the clamped number of seconds.
        /// </summary>
        protected System.Threading.CancellationTokenSource m_scanCancel;
        private const int CONNECTION_TIMEOUT_SECONDS = 15;

        private IBleGattServerConnection _gattServer;
        public IBleGattServerConnection GattServer
        {
            get { return _gattServer; }
            set { _gattServer = value; }
        }

        private IBluetoothLowEnergyAdapter _bleAdapter;
        public IBluetoothLowEnergyAdapter BleAdapter
        {
            get { return _bleAdapter; }
            set { _bleAdapter = value; }
        }

        public bool IsBluetoothAdapterEnabled
        {
            get { return BleAdapter.CurrentState.Value == EnabledDisabledState.Enabled; }
        }

        public BluetoothService(IBluetoothLowEnergyAdapter bleAdapter)
        {
            BleAdapter = bleAdapter;
        }

        public async Task<bool> ToggleBluetoothAdapter(bool enable)
        {
            // Any running scan is cancelled before the adapter is switched on or off.
            StopScan();
            try
            {
                return enable
                    ? await BleAdapter.EnableAdapter()
                    : await BleAdapter.DisableAdapter();
            }
            catch (System.Security.SecurityException)
            {
                // A SecurityException is reported as a BleError message, and the method then
                // returns false.
                ErrorHandler("Cannot enable bluetooth adapter.");
            }
            return false;
        }

        public void StopScan()
        {
            m_scanCancel?.Cancel();
        }

        public async Task<ObservableCollection<BlePeripheralViewModel>> StartScan(double seconds, bool logResults = false)
        {
            // On Android a scan runs only once location permission is granted. Otherwise an alert
            // is shown without waiting for it, and an empty collection is returned.
            if (Device.RuntimePlatform == Device.Android && await CheckLocationPermissionsAsync() != PermissionStatus.Granted)
            {
                _ = UserDialogs.Instance.AlertAsync(
                    CommonStringResources.BluetoothService_NeedLocationPermission_Message,
                    CommonStringResources.BluetoothService_NeedLocationPermission_Title,
                    CommonStringResources.Ok);
                return new ObservableCollection<BlePeripheralViewModel>();
            }

            StopScan();
            // Each scan gets a new collection, so a collection returned by an earlier scan stops
            // receiving devices.
            _foundDevices = new ObservableCollection<BlePeripheralViewModel>();
            // When the adapter is disabled, no scan starts and the empty collection is returned.
            if (!IsBluetoothAdapterEnabled)
            {
                return _foundDevices;
            }
            // The clamped value sets the token's timeout, which is what ends ScanForBroadcasts.
            seconds = BleAppUtils.ClampSeconds(seconds);
            m_scanCancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(seconds));

            if (logResults)
                Log.Trace($"Startin BLE Device Scan: Timeout in {seconds} seconds.");
            // Each advertisement is handled on the main thread, so _foundDevices is changed only
            // there.
            await BleAdapter.ScanForBroadcasts(peripheral => Device.BeginInvokeOnMainThread(() =>
            {
                // A peripheral already in the list, matched with Equals, is updated in place and
                // is not announced again.
                var device = _foundDevices.FirstOrDefault(d => d.Equals(peripheral));
                if (device != null)
                {
                    device.Update(peripheral);
                    return;
                }
                // Advertisements without a name are dropped and not added to the list.
                if (peripheral.Advertisement.DeviceName == null)
                {
                    if (logResults)
                        Log.Trace("Device Found: Non-Traceable Device.");
                    return;
                }
                // The ordinal comparison is case-sensitive, so "CC6535-..." is accepted and
                // "cc6535-..." is not. The message carries a separate view model instance from the
                // one added to the list.
                if (peripheral.Advertisement.DeviceName.StartsWith("CC", StringComparison.Ordinal))
                {
                    _foundDevices.Add(new BlePeripheralViewModel(peripheral));
                    MessagingCenter.Send<string, BlePeripheralViewModel>(StandardSender, TraceableDeviceFound, new BlePeripheralViewModel(peripheral));
                }

            }), m_scanCancel.Token);
            return _foundDevices;
        }
        /// <summary>
        /// The permission is requested only when it is not already granted, and the rationale
        /// result is ignored. Any exception gives Unknown, which StartScan treats as not granted.
        /// </summary>
        public async Task<PermissionStatus> CheckLocationPermissionsAsync()
        {
            try
            {
                var locationPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (locationPermissionStatus != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location);
                    var results =
                        await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    // When the request result has no Location entry, the status from the first
                    // check is returned.
                    if (results.ContainsKey(Permission.Location))
                        locationPermissionStatus = results[Permission.Location];
                }
                return locationPermissionStatus;
            }
            catch (Exception)
            {
                return PermissionStatus.Unknown;
            }
        }

        /// <summary>
        /// Having no connection counts as closed. Otherwise the method returns true only if the
        /// state is Disconnected once Disconnect completes.
        /// </summary>
        public async Task<Boolean> CloseConnection()
        {
            if (GattServer == null)
                return true;
            await GattServer.Disconnect();
            return GattServer.State == ConnectionState.Disconnected;
        }

        public async Task<BlePeripheralViewModel> OpenConnection(BlePeripheralViewModel Peripheral)
        {
            // The connection attempt times out after 15 seconds, and each progress step is written
            // to Peripheral.Connection as text.
            var connection = await BleAdapter.ConnectToDevice(Peripheral.Model, TimeSpan.FromSeconds(CONNECTION_TIMEOUT_SECONDS),
                progress => { Peripheral.Connection = progress.ToString(); });
            // Only a successful connection replaces GattServer and gets a state subscription that
            // closes the connection when the device disconnects; a failed one throws, so no earlier
            // device's services are listed.
            if (connection.IsSuccessful())
            {
                GattServer = connection.GattServer;
                Observer.Subscribe(GattServer, async state =>
                {
                    if (state == ConnectionState.Disconnected)
                        await CloseConnection();
                });
            }
            else
            {
                throw new Exception("Unable to connect to " + Peripheral.Name + " (" + connection.ConnectionResult + ")");
            }

            var services = (await GattServer.ListAllServices()).ToList();

            // Services already on the view model, matched by Guid, are skipped, so connecting
            // again adds no duplicate services or characteristics.
            foreach (var serviceId in services)
            {
                if (!Peripheral.Services.Any(viewModel => viewModel.Guid.Equals(serviceId)))
                {
                    Peripheral.Services.Add(new BleGattServiceViewModel(serviceId));
                    await AddCharacteristics(serviceId, Peripheral);
                }
            }

            // The message is sent only when the view model has no services at all, counting those
            // added on earlier connections.
            if (Peripheral.Services.Count == 0)
                MessagingCenter.Send<string, string>(StandardSender, ServiceError, "No service found.");

            // The final connection state replaces the progress text written during connecting.
            Peripheral.Connection = GattServer.State.ToString();
            return Peripheral;
        }

        private async Task<bool> AddCharacteristics(Guid serviceId, BlePeripheralViewModel selectedPeripheral)
        {
            // A null listing adds nothing. Each characteristic is added under the service entry
            // with the same Guid, which OpenConnection adds just before this call. The method
            // returns true in every case.
            var listServiceCharacteristics = (await GattServer.ListServiceCharacteristics(serviceId))?.ToList();
            if (listServiceCharacteristics != null)
                foreach (var characteristic in listServiceCharacteristics)
                {
                    selectedPeripheral.Services.FirstOrDefault(arg => arg.Guid == serviceId).Characteristic.Add(new BleGattCharacteristicViewModel(serviceId, characteristic));
                }
            return true;
        }

        /*****    READ   ****/
        public async Task<Byte[]> ReadCharacteristics(BleGattServiceViewModel deviceInfo)
        {
            // Reads the first characteristic in the list, so the service view model must hold at
            // least one entry.
            return await GattServer.ReadCharacteristicValue(deviceInfo.Guid, deviceInfo.Characteristic[0].Id);
        }

        public async Task<Byte[]> ReadCharacteristic(Guid service, Guid characteristic)
        {
            return await GattServer.ReadCharacteristicValue(service, characteristic);
        }

        public async Task<Byte[]> ConfigCharacteristics(BleGattServiceViewModel bleGattService)
        {
            // Reads the second characteristic, at index 1, so the service must hold at least two
            // entries.
            return await GattServer.ReadCharacteristicValue(bleGattService.Guid, bleGattService.Characteristic[1].Id);
        }

        /****    WRITE   ****/

        public async Task<Byte[]> WriteCharacteristics(Guid service, Guid characteristics, Byte[] bytes)
        {
            return await GattServer.WriteCharacteristicValue(service, characteristics, bytes);
        }

        public void Notify(Guid service, Guid characteristic, Action<Byte[]> onNotify)
        {
            // Errors during the notification are passed to ErrorHandler(Exception) and sent under
            // the "Error" message.
            GattServer.NotifyCharacteristicValue(service, characteristic, onNotify, ErrorHandler);
        }

        private void ErrorHandler(Exception ex)
        {
            // Exceptions go out under ServiceError and strings under BluetoothError, so a
            // subscriber must match both the message name and the argument type.
            MessagingCenter.Send(StandardSender, ServiceError, ex);
        }

        private void ErrorHandler(string args)
        {
            MessagingCenter.Send(StandardSender, BluetoothError, args);
        }
    }
}
