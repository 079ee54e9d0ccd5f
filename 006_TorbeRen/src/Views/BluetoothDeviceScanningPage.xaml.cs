/*
 * Code-behind for a page that scans for Bluetooth dataloggers. The constructor attaches the given
 * view model, builds the XAML controls, then subscribes to the view model's status event and to
 * taps on the scan and cancel toolbar icons. Each status is turned into header, alert and toolbar
 * updates, and picking a device in the list asks the view model to connect to it.
 */
using System;
using Common.Bluetooth.Util;
using Common.Bluetooth.Xamarin.ViewModels;
using Common.Xamarin.Utils;
using BridaRa.Helper;
using TorbeRen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRen.Views
{
    public partial class BluetoothDeviceScanningPage : ContentPage
    {
        /// <summary>
        /// Yields null if BindingContext is not this view model type; the handlers below use it
        /// unchecked, so they rely on WireViewModel setting a context of this type.
        /// </summary>
        BluetoothDeviceScanningPageViewModel ViewModel => BindingContext as BluetoothDeviceScanningPageViewModel;

        public BluetoothDeviceScanningPage(BaseViewModel vm)
        {
            this.WireViewModel(vm);

            try
            {
                InitializeComponent();
            }
            catch(Exception)
            {

            }

            NavigationPage.SetHasNavigationBar(this, true);

            ViewModel.BluetoothStatusChanged += ViewModel_BluetoothStatusChanged;
            // These subscriptions come after InitializeComponent because the named toolbar
            // controls only exist once it has run.
            ToolbarCancel.IconTapped += ToolbarCancel_IconTapped;
            ToolbarScan.IconTapped += ToolbarScan_IconTapped;
        }

        private void ToolbarCancel_IconTapped(CustomControls.FontAwesomeIcon icon)
        {
            ViewModel.StopScan();
        }

        private void ToolbarScan_IconTapped(CustomControls.FontAwesomeIcon icon)
        {
            ViewModel.PullToRefreshCommand.Execute(null);
        }

        void ViewModel_BluetoothStatusChanged(BluetoothServiceState status)
        {
            // All control updates are marshalled to the main thread, so the event can be raised
            // from any thread.
            MainThread.BeginInvokeOnMainThread(() => {
                switch (status)
                {
                    // This case and the location case show a critical alert and the scan icon so
                    // the user can retry after changing the setting; cancel is hidden because no
                    // scan is running.
                    case BluetoothServiceState.BluetoothNotOn:
                        PageHeader.Title = "Service Unavailable";
                        ToolbarScan.IsVisible = true;

                        Alert.AlertType = "Critical";
                        Alert.Title = "Bluetooth Not Enabled";
                        Alert.Message = "Bluetooth is not enabled on your mobile device and is required to scan for TorbeRen™ Dataloggers.";

                        AlertContainer.IsVisible = true;
                        ToolbarCancel.IsVisible = false;
                        break;
                    case BluetoothServiceState.LocationPermission:
                        PageHeader.Title = "Service Unavailable";
                        ToolbarScan.IsVisible = true;

                        Alert.AlertType = "Critical";
                        Alert.Title = "Location Permission Not Enabled";
                        Alert.Message = "Location Permission is not enabled on your Android device and is required to scan for TorbeRen™ Dataloggers.";

                        AlertContainer.IsVisible = true;
                        ToolbarCancel.IsVisible = false;
                        break;
                    case BluetoothServiceState.NoDevices:
                        PageHeader.Title = "No Devices";
                        ToolbarScan.IsEnabled = true;
                        ToolbarScan.IconUnicode = "\uF2F1";

                        Alert.AlertType = "Warning";
                        Alert.Title = "No Devices Found";
                        Alert.Message = "Quickly double-tap the Start/Stop button on the front of your TorbeRen™ Datalogger to put it in the discoverable mode and try again.";

                        AlertContainer.IsVisible = true;
                        ToolbarCancel.IsVisible = false;
                        break;
                    // Only the header and cancel icon change here; the alert and scan icon keep
                    // whatever the previous status left on them.
                    case BluetoothServiceState.DevicesInRange:
                        PageHeader.Title = "Devices In Range";
                        ToolbarCancel.IsVisible = false;
                        break;
                    case BluetoothServiceState.Scanning:
                        PageHeader.Title = "Scanning...";

                        // The scan icon stays disabled for the whole scan; it is enabled again
                        // only by the NoDevices and NotScanning cases.
                        ToolbarScan.IsEnabled = false;
                        ToolbarScan.IconUnicode = "\uF519";

                        Alert.AlertType = "Info";
                        Alert.Title = "Scanning for Devices";
                        Alert.Message = "Quickly double-tap the Start/Stop button on the front of your TorbeRen™ Datalogger to put it in the discoverable mode.";

                        AlertContainer.IsVisible = true;
                        ToolbarCancel.IsVisible = true;
                        break;
                    case BluetoothServiceState.NotScanning:
                        ToolbarScan.IsEnabled = true;
                        ToolbarScan.IconUnicode = "\uF2F1";


                        // The alert's visibility follows the view model's ShowAlert flag, while
                        // its text stays as the last status that set it.
                        AlertContainer.IsVisible = ViewModel.ShowAlert;
                        ToolbarCancel.IsVisible = false;
                        break;
                    default:
                        break;
                }
            });
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below fires this handler again with a null item, which this
            // check skips; clearing also lets the same device be picked again.
            if (e.SelectedItem != null)
            {
                ViewModel.ShowDeviceConfigurationScreen = true;
                ViewModel.ConnectToDeviceCommand.Execute((BlePeripheralViewModel)e.SelectedItem);
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
