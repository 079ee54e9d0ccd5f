/*
 * Scans for Bluetooth LE peripherals, lists the ones found, and opens a connection to the one the
 * user picks. It then hands the shared BluetoothService and that peripheral to the
 * device-configuration page or the trip-download page, depending on the mode given to the
 * constructor. Arriving at the page starts a refreshing scan and subscribes to MessagingCenter
 * messages that append found devices and show errors. Leaving the page unsubscribes and empties
 * the list. Scan outcomes reach the UI through bound flags and the BluetoothStatusChanged event.
 */
using Acr.UserDialogs;
using Common.Bluetooth.Util;
using Common.Bluetooth.Xamarin.Services;
using Common.Bluetooth.Xamarin.ViewModels;
using Common.Xamarin.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorbeRen.ViewModels
{
    public class BluetoothDeviceScanningPageViewModel : BaseViewModel
    {
        #region Delegates
        /// <summary>
        /// During a pull-to-refresh, listeners get Scanning, then one outcome (BluetoothNotOn,
        /// NoDevices or DevicesInRange, or none if the scan threw), then NotScanning.
        /// </summary>
        public delegate void BluetoothStatusChangedDelegate(BluetoothServiceState status);
        public event BluetoothStatusChangedDelegate BluetoothStatusChanged;
        #endregion

        #region Attributes
        /// <summary>
        /// Static, so every constructor call replaces the service that all instances and the
        /// navigation methods share.
        /// </summary>
        public static BluetoothService _bluetoothService;
        private readonly BluetoothDeviceMode _deviceMode;
        /// <summary>
        /// Static holder for the peripheral returned by the last successful OpenConnection; it is
        /// set before navigation starts.
        /// </summary>
        public static BlePeripheralViewModel SelectedPeripheral;
        protected CancellationTokenSource m_scanCancel;
        /// <summary>
        /// Kept as the title when the mode is neither ConfigureDevice nor UploadDeviceData, because
        /// the constructor's switch has no default branch.
        /// </summary>
        private string _pageTitle = "Data Loggers";
        private const int CONNECTION_TIMEOUT_SECONDS = 15;
        #endregion

        #region Constructors
        public BluetoothDeviceScanningPageViewModel(BluetoothDeviceMode deviceMode = BluetoothDeviceMode.ConfigureDevice)
        {
            _deviceMode = deviceMode;            
            FoundDevices = new ObservableCollection<BlePeripheralViewModel>();
            _bluetoothService = new BluetoothService(App.SharedBluetoothAdapter);

            // Runs a 10-second scan directly, without the list clearing, IsRefreshing toggling and
            // Scanning/NotScanning events that DoPullToRefresh adds around the same call.
            ScanForDevicesCommand = new Command(async () => await StartScan(10));
            // The tapped list item arrives as the command parameter and is passed straight to
            // OpenConnection.
            ConnectToDeviceCommand = new Command<BlePeripheralViewModel>(OpenConnection);
            PullToRefreshCommand = new Command(DoPullToRefresh);

            switch (_deviceMode)
            {
                case BluetoothDeviceMode.ConfigureDevice:
                    PageTitle = "Configure Dataloggers";
                    break;

                case BluetoothDeviceMode.UploadDeviceData:
                    PageTitle = "Download Trip Data";
                    break;
            }
        }
        #endregion

        #region Properties
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        public bool ShowNoDevicesFound
        {
            get => _showNoDevicesFound;
            set => SetProperty(ref _showNoDevicesFound, value);
        }

        public BleGattCharacteristicViewModel ReadingCharacteristic
        {
            get { return _readingCharacteristic; }
            set { SetProperty(ref _readingCharacteristic, value); }
        }

        public BleGattCharacteristicViewModel ConfigInfoCharacteristic
        {
            get { return _configInfoCharacteristic; }
            set { SetProperty(ref _configInfoCharacteristic, value); }
        }

        public BleGattServiceViewModel BleCustomService
        {
            get { return _bleCustomService; }
            set { SetProperty(ref _bleCustomService, value); }
        }

        public bool IsScanning
        {
            get { return m_isScanning; }
            set { SetProperty(ref m_isScanning, value); }
        }

        public bool ShowDeviceConfigurationScreen
        {
            get { return _showDeviceConfigurationScreen; }
            set { SetProperty(ref _showDeviceConfigurationScreen, value); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public bool ShowAlert
        {
            get { return _showAlert; }
            set { SetProperty(ref _showAlert, value); }
        }

        public ObservableCollection<BlePeripheralViewModel> FoundDevices
        {
            get { return _foundDevices; }
            set { SetProperty(ref _foundDevices, value); }
        }

        /// <summary>
        /// Counts connection tries for the Android retry limit in OpenConnection. StartScan and
        /// StopScan reset it to zero; a successful connection does not.
        /// </summary>
        public int OpenConnectionAttempts { get; private set; }
        #endregion

        #region Commands
        public ICommand ScanForDevicesCommand { get; }
        public Command<BlePeripheralViewModel> ConnectToDeviceCommand { get; }
        public Command RefreshCommand { get; }
        public Command PullToRefreshCommand { get; }
        #endregion

        #region Private Methods
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            // The IsRefreshing check keeps a second scan from starting if a refresh is still in
            // progress when the page reappears.
            if (!IsRefreshing)
            {
                PullToRefreshCommand.Execute(null);
            }

            // The string "BleService" is the subscriber key here. OnNavigatedFrom passes the same
            // key, message names and type arguments to remove these handlers before the next visit
            // subscribes again.
            MessagingCenter.Subscribe<string, BlePeripheralViewModel>("BleService", "DeviceFound", (sender, device) =>
                            {
                                FoundDevices.Add(device);
                            });

            MessagingCenter.Subscribe<string, string>("BleService", "BleError", (sender, message) =>
            {
                // The alert is not awaited; the sender string becomes the dialog title.
                App.SharedDialogs.AlertAsync(message, sender, null);
            });                       
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            MessagingCenter.Unsubscribe<string, string>("BleService", "BleError");
            MessagingCenter.Unsubscribe<string, BlePeripheralViewModel>("BleService", "DeviceFound");

            // Emptying the list on leave means a return visit shows only devices reported during
            // the new scan.
            FoundDevices.Clear();
        }

        /// <summary>
        /// async void, so the command returns at the first incomplete await and callers cannot
        /// observe when the scan finishes.
        /// </summary>
        private async void DoPullToRefresh()
        {
            // Clears the list and hides both alerts first, so each refresh shows only devices and
            // results from its own scan.
            FoundDevices.Clear();
            ShowNoDevicesFound = false;
            ShowAlert = false;
            IsRefreshing = true;
            // Scanning is raised before scanning and NotScanning after the awaited scan, so
            // listeners see both states in this order.
            RaiseBluetoothStatusChanged(BluetoothServiceState.Scanning);

            //Start BLE scan
            await StartScan(10);

            IsRefreshing = false;
            // This NotScanning event follows whatever state StartScan raised, including
            // NoDevices or BluetoothNotOn.
            RaiseBluetoothStatusChanged(BluetoothServiceState.NotScanning);
        }

        /// <summary>
        /// Stops the service's scan and derives the result from the list as it stands. For example,
        /// with three devices listed, ShowNoDevicesFound becomes false and NotScanning is raised;
        /// with an empty list, NoDevices is raised. Any exception is shown in a dialog instead of
        /// being thrown.
        /// </summary>
        public void StopScan()
        {
            try
            {
                _bluetoothService.StopScan();
                ShowAlert = false;
                ShowNoDevicesFound = FoundDevices.Count == 0;
                IsRefreshing = false;
                OpenConnectionAttempts = 0;
                if (ShowNoDevicesFound)
                {
                    RaiseBluetoothStatusChanged(BluetoothServiceState.NoDevices);
                }
                else
                {
                    RaiseBluetoothStatusChanged(BluetoothServiceState.NotScanning);
                }
            }
            catch (Exception ex)
            {
                App.SharedDialogs.AlertAsync(ex.Message + ". Please try again.", "Stop Scan Error", null);
            }
        }

        /// <summary>
        /// Each call increments OpenConnectionAttempts before connecting. The loading dialog is
        /// disposed when the using block ends, before navigation begins.
        /// </summary>
        private async void OpenConnection(BlePeripheralViewModel peripheral)
        {
            IsBusy = true;

            try
            {
                OpenConnectionAttempts++;
                using (App.SharedDialogs.Loading())
                {
                    SelectedPeripheral = await _bluetoothService.OpenConnection(peripheral);
                }

                switch (_deviceMode)
                {
                    case BluetoothDeviceMode.ConfigureDevice:
                        NavigateToDeviceConfiguration(SelectedPeripheral);
                        break;

                    case BluetoothDeviceMode.UploadDeviceData:
                        NavigateToUploadDeviceData(SelectedPeripheral);
                        break;
                }
            }
            catch (Exception ex)
            {
                // On Android, a failure waits one second and calls this method again without
                // awaiting it. Attempts 1 to 4 retry and the fifth failure shows the alert, so at
                // most five tries are made. Other platforms alert after the first failure.
                if (Device.RuntimePlatform == Device.Android &&
                    OpenConnectionAttempts < 5)
                {
                    await Task.Delay(1000);
                    OpenConnection(peripheral);
                }
                else
                {
                    await App.SharedDialogs.AlertAsync(ex.Message + ". Please try again.", "Connection Error", null);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void NavigateToUploadDeviceData(BlePeripheralViewModel blePeripheral)
        {
            // Passes the same service instance that opened the connection, so the download page
            // works over that connection.
            await App.RootPage.NavigateToDownloadTrip(_bluetoothService, blePeripheral);
        }

        private async void NavigateToDeviceConfiguration(BlePeripheralViewModel blePeripheral)
        {
            // Passes the same service instance that opened the connection, so the configuration
            // page works over that connection.
            await App.RootPage.NavigateToConfigureDevice(_bluetoothService, blePeripheral);
        }

        /// <summary>
        /// Reports one outcome per call through the flags and BluetoothStatusChanged. If an
        /// exception is caught, no state event is raised, so a refresh's closing NotScanning is the
        /// only event that follows Scanning.
        /// </summary>
        private async Task StartScan(int seconds)
        {
            try
            {
                // Reset open connection attempts
                OpenConnectionAttempts = 0;

                // A missing adapter is reported as BluetoothNotOn, the same state as an adapter that
                // stays off.
                if (App.SharedBluetoothAdapter == null)
                {
                    ShowAlert = true;
                    RaiseBluetoothStatusChanged(BluetoothServiceState.BluetoothNotOn);
                    return;
                }

                // Check if the adapter is enabled.            
                if (!_bluetoothService.IsBluetoothAdapterEnabled)
                {
                    // The adapter state is read again below because this request may leave the
                    // adapter off.
                    await _bluetoothService.ToggleBluetoothAdapter(true);
                }

                if (_bluetoothService.IsBluetoothAdapterEnabled)
                {
                    var devices = await _bluetoothService.StartScan(seconds, false);
                    // With no devices found, the alert is shown and NoDevices is raised;
                    // otherwise DevicesInRange, since the awaited scan has already ended.
                    ShowNoDevicesFound = !devices.Any();

                    if (ShowNoDevicesFound)
                    {
                        ShowAlert = true;
                        RaiseBluetoothStatusChanged(BluetoothServiceState.NoDevices);
                    }
                    else
                    {
                        RaiseBluetoothStatusChanged(BluetoothServiceState.DevicesInRange);
                    }
                }
                else
                {
                    // Reached when the adapter is still off after the enable request. The alert is
                    // shown and the same BluetoothNotOn state as a missing adapter is raised.
                    ShowAlert = true;
                    RaiseBluetoothStatusChanged(BluetoothServiceState.BluetoothNotOn);
                }
            }
            catch (Exception ex)
            {
                await App.SharedDialogs.AlertAsync(ex.Message + ". Please try again.", "Start Scan Error", null);
            }
        }

        /// <summary>
        /// The null-conditional call makes raising a no-op when nothing is subscribed.
        /// </summary>
        private void RaiseBluetoothStatusChanged(BluetoothServiceState status)
        {
            BluetoothStatusChanged?.Invoke(status);
        }
        #endregion

        #region Fields
        private bool _showNoDevicesFound;
        private BleGattCharacteristicViewModel _readingCharacteristic;
        private BleGattCharacteristicViewModel _configInfoCharacteristic;
        private BleGattServiceViewModel _bleCustomService;
        private bool m_isScanning;
        private bool _showDeviceConfigurationScreen;
        private bool _isRefreshing;
        private bool _showAlert;
        /// <summary>
        /// Assigned in the constructor. Add and Clear notify bindings through the collection
        /// itself, while replacing it through FoundDevices notifies through SetProperty.
        /// </summary>
        private ObservableCollection<BlePeripheralViewModel> _foundDevices;
        #endregion
    }
}
