/*
 * Backs the trip report page for a connected Bluetooth peripheral: it downloads trip data through
 * a communication controller and keeps the report settings in a ReportOptions object. On
 * navigation to the page it subscribes to Bluetooth notifications. Unless a trip has already
 * uploaded, it then reads the device information, the default configuration and the current
 * configuration in that order. If those reads report no upload errors, it prepares a trip for a
 * generic user account and starts the download. On navigation away it stops any running download,
 * unsubscribes and closes the connection. Most option properties read and write straight through
 * UserOptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Bluetooth.Xamarin.Controllers;
using Common.Bluetooth.Xamarin.ViewModels;
using Common.Xamarin.User;
using Common.Xamarin.User.Preferences;
using Common.Xamarin.Utils;
using TorbeRen.Models;

namespace TorbeRen.ViewModels
{
    public class BluetoothTripUploadPageViewModel : BaseViewModel
    {
        // Class Properties
        private readonly Common.Bluetooth.Xamarin.Services.BluetoothService _bluetoothService;
        /// <summary>
        /// Built in the constructor from the same peripheral and Bluetooth service passed in; every
        /// device read and the trip download go through this controller.
        /// </summary>
        public TraceableDeviceCommunicationController CommunicationController { get; set; }
        private BlePeripheralViewModel _connectedBlePeripheral;
        private string _headerTitle;
        private string _tripName;
        private string _userName;
        private string _notes;
        private long _locationID;
        private string _serialNum;
        private bool _doubleSpaceReport;
        private bool _includeAlarmDetails;
        private bool _includeExceptions;
        public List<string> TripDownloadExceptions { get; set; } = new List<string>();

        /// <summary>
        /// Returns the currently selected Peripheral
        /// </summary>
        public BlePeripheralViewModel SelectedBlePeripheral
        {
            get => _connectedBlePeripheral;
            set => SetProperty(ref _connectedBlePeripheral, value);
        }

        public string HeaderTitle
        {
            get => _headerTitle;
            set => SetProperty(ref _headerTitle, value);
        }

        public string TripName
        {
            // The getter copies UserOptions.TripName into the backing field on each read, so
            // UserOptions is the stored value. SetProperty therefore compares the new value
            // against the last read value before the setter writes it to UserOptions.
            get =>_tripName= UserOptions.TripName;
            set
            {
                SetProperty(ref _tripName, value);
                UserOptions.TripName = value;
            }
        }

        public string UserName {
            get => _userName= UserOptions.UserName;
            set
            {
                SetProperty(ref _userName, value);
                UserOptions.UserName = value;
            }
        }

        public string Notes
        {
            get => _notes= UserOptions.Notes;
            set
            {
                SetProperty(ref _notes, value);
                UserOptions.Notes = value;
            }
        }

        public long LocationID
        {
            get => _locationID;
            set => SetProperty(ref _locationID, value);
        }

        public string SerialNum
        {
            get => _serialNum;
            set => SetProperty(ref _serialNum, value);
        }

        public bool DoubleSpaceReport
        {
            get => _doubleSpaceReport= UserOptions.DoubleSpaceReport;
            set
            {
                SetProperty(ref _doubleSpaceReport, value);
                UserOptions.DoubleSpaceReport = value;
            }
        }

        /// <summary>
        /// The mirrored properties read from this object, so giving it a new instance changes what
        /// they return. Replacing it raises no change notification for any of those properties.
        /// </summary>
        public ReportOptions UserOptions { get; set; } = new ReportOptions();

        /// <summary>
        /// The initializer value true only lasts until the first get, which overwrites the field
        /// from UserOptions.IncludeAlarms.
        /// </summary>
        private bool _includeAlarms = true;
        public bool IncludeAlarms
        {
            get => _includeAlarms = UserOptions.IncludeAlarms;
            set
            {
                SetProperty(ref _includeAlarms, value);
                UserOptions.IncludeAlarms = value;
            }
        }
        public bool IncludeAlarmDetails {
            get =>_includeAlarmDetails= UserOptions.IncludeAlarmDetails;
            set
            {
                SetProperty(ref _includeAlarmDetails, value);
                UserOptions.IncludeAlarmDetails = value;
            }
        }

        public bool IncludeExceptions {
            get => _includeExceptions= UserOptions.IncludeExceptions;
            set
            {
                SetProperty(ref _includeExceptions, value);
                UserOptions.IncludeExceptions = value;
            }
        }

        private bool _sortChannels = true;
        public bool SortChannels {
            get => _sortChannels= UserOptions.SortChannels;
            set
            {
                SetProperty(ref _sortChannels, value);
                UserOptions.SortChannels = value;
            }
        }

        private bool _includeSignatureLine = true;
        public bool IncludeSignatureLine {
            get => _includeSignatureLine = UserOptions.IncludeSignatureLine;
            set
            {
                SetProperty(ref _includeSignatureLine, value);
                UserOptions.IncludeSignatureLine = value;
            }
        }

        private bool _includeDeviceSettings = true;
        public bool IncludeDeviceSettings {
            get => _includeDeviceSettings = UserOptions.IncludeDeviceSettings;
            set
            {
                SetProperty(ref _includeDeviceSettings, value);
                UserOptions.IncludeDeviceSettings = value;
            }
        }

        public delegate void AlertMessageDelegate(string title, string message);

        /// <summary>
        /// Raised only through RaiseAlertMessage, where the null-conditional invoke makes it a
        /// no-op when nothing has subscribed.
        /// </summary>
        public event AlertMessageDelegate AlertMessage;

        #region Constructor

        public BluetoothTripUploadPageViewModel(Common.Bluetooth.Xamarin.Services.BluetoothService bluetoothService, BlePeripheralViewModel selectedPeripheral)
        {
            HeaderTitle = "Trip Reporting";
            _bluetoothService = bluetoothService;
            SelectedBlePeripheral = selectedPeripheral;
            IsBusy = false;
            // Created last, from the same peripheral and service stored above.
            CommunicationController = new TraceableDeviceCommunicationController(selectedPeripheral, bluetoothService);
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it, so the page may appear before
        /// the device reads finish.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            // 1. Refresh this page's view model properties
            base.OnNavigatedTo();

            // The loading dialog stays up for the whole block, including every awaited read, and
            // is disposed when the block exits.
            using (App.SharedDialogs.Loading())
            {
                // Subscribing comes before the reads so the controller receives device
                // notifications during them.
                CommunicationController.SuscribeToBluetoothNotifications();

                // Skips the device reads and the download when a trip has already uploaded, for
                // example on returning to this page. In that case only the subscription above
                // runs.
                if (!CommunicationController.HasSuccessfullyUploadedTrip)
                {
                    // 1. Get Device Serial Number from Connected Device
                    await CommunicationController.ReadDeviceInformation();

                    // 1a. Get the default device attributes to be certain no limits are set
                    await CommunicationController.ReadDefaultDeviceConfiguration();

                    // 2. Read the device
                    await CommunicationController.ReadCurrentDeviceConfiguration(true);

                    // 2.1 Get Generic User Account 
                    // 2.2 Get Trip Data;
                    if (!CommunicationController.HasTripUploadErrors)
                    {
                        // Add Serial Number To UserOptions
                        SerialNum = CommunicationController.SerialNumber;
                        // 2.1
                        CommunicationController.PrepareTrip(GenericUserAccount());
                        //2.2
                        CommunicationController.StartTripDataDownload(true);
                    }
                }
            }
        }

        #endregion

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();

            // The stop runs on a background task and is not awaited. The unsubscribe and
            // connection close below may therefore start before the download has stopped.
            if (CommunicationController.IsUploadingTripData){
                Task.Run(async () => await CommunicationController.StopTripDataDownload());
            }

            CommunicationController.UnsuscribeFromBluetoothNotifications();

            // The connection close is also not awaited, so this method returns while the close is
            // still running.
            Task.Run(async () => await _bluetoothService.CloseConnection());
        }

        #region Private Methods

        private void RaiseAlertMessage(string title, string message) =>
            AlertMessage?.Invoke(title, message);

        /// <summary>
        /// These will be passed through to the controller that will build the
        /// request for trip information
        /// </summary>
        /// <returns></returns>
        private UserViewModel GenericUserAccount()
        {
            // Builds a fixed account with account and user ids of zero. The controller uses it
            // when preparing the trip request.
            var u = new UserViewModel();
            u.AccountId = 0;
            u.Email = "sales@company.example";
            u.IsAdmin = true;
            u.IsEmailEnabled = true;
            u.IsPushEnabled = false;
            u.IsSmsEnabled = false;
            u.Username = "Generic";
            u.FirstName = "Generic";
            u.LastName = "User";
            u.CountryCode = "USA";
            u.PhoneNumber = "1-800-555-0100";
            u.Password = "password";
            u.ConfirmPassword = "password";
            u.UserPreferences = new List<UserPreferenceViewModel>();
            UserPreferenceViewModel p = new UserPreferenceViewModel();
            // Takes whatever unit of measure the controller holds when this is called.
            // OnNavigatedTo calls this only after the device reads have run.
            p.UpdateUom(CommunicationController.DeviceUnitOfMeasure);
            p.DataTypeName = "Temperature";
            p.UserId = 0;
            p.Id = 1;
            u.UserPreferences.Add(p);
            // Do the humidity
            if (SelectedBlePeripheral.Specification.IncludesHunidity){
                UserPreferenceViewModel q = new UserPreferenceViewModel {
                    UomId = 1,
                    UnitLabel = "%",
                    UnitName = "Percent",
                    DataTypeName = "Humidity",
                    UserId = 0,
                    Id = 2
                };

                u.UserPreferences.Add(q);
            }

            return u;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// async void, so callers cannot await the stop or observe its completion.
        /// </summary>
        public async void StopUploading()
            => await CommunicationController.StopTripDataDownload();

        /// <summary>
        /// Rebuilds the account and restarts the download without repeating the device reads. It
        /// relies on the serial number and unit of measure gathered in OnNavigatedTo. It passes
        /// false to StartTripDataDownload, where OnNavigatedTo passes true.
        /// </summary>
        public void RetryTripUpload()
        {
            CommunicationController.PrepareTrip(GenericUserAccount());
            CommunicationController.StartTripDataDownload(false);
        }
        #endregion
    }

}
