using Common.Bluetooth.Util;
using Common.Bluetooth.Xamarin.Services;
using Common.Bluetooth.Xamarin.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using TorbeRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRen.Views
{
    /// <summary>
    /// Page mit Unterseiten für das Seitenmenü
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Each menu key gets one NavigationPage that is built once and then reused, so a page
        /// keeps its state and its pushed stack when the user switches away and back.
        /// </summary>
        public Dictionary<string, NavigationPage> ChildPages { get; private set; } = new Dictionary<string, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();

            MasterBehavior = MasterBehavior.Split;
            // Runs without being awaited, so Config replaces the AboutPage that the XAML sets as
            // the first Detail.
            NavigateFromMenu("Config");
        }



        /// <summary>
        /// Aufgerufen von der Menüseite, um zu bestimmter Seite zu navigieren
        /// </summary>
        public async Task NavigateFromMenu(string key)
        {
            NavigationPage child = null;
            Page page = null;

            //Wurde Seite bereits erzeugt
            if (!ChildPages.ContainsKey(key))
            {
                switch (key)
                {
                    //#6 Configure --> Wenn Konfiguration -> Scan for BLE Devices
                    case "Config":
                        page = new BluetoothDeviceScanningPage(
                            new BluetoothDeviceScanningPageViewModel(BluetoothDeviceMode.ConfigureDevice));
                        break;

                    //#9 Download Data --> Download -> Scan for BLE Devices
                    case "Download":
                        page = new BluetoothDeviceScanningPage(
                            new BluetoothDeviceScanningPageViewModel(BluetoothDeviceMode.UploadDeviceData));
                        break;

                    case "About":
                        page = new AboutPage(new AboutPageViewModel());
                        break;

                    // An unknown key creates and caches nothing and leaves Detail as it is; it
                    // only closes the menu.
                    default:
                        CloseMenu();
                        return;
                }

                child = new NavigationPage(page);
                child.BarBackgroundColor = App.PrimaryColor;
                ChildPages.Add(key, child);
            }
            else
            {
                child = ChildPages[key];
            }

            // The cached page may already be shown; in that case Detail is not assigned again.
            if (child != null && Detail != child)
            {
                Detail = child;
            }

            CloseMenu();
        }



        /// <summary>
        /// Aufgerufen von der Ergebnisseite nach erfolgreicher Konfiguration eines Traceable Devices
        /// </summary>
        public async Task NavigateToConfigureDevice(BluetoothService bluetoothService, BlePeripheralViewModel blePeripheral)
        {
            // With no Detail there is no stack to push onto, so nothing happens.
            if (Detail == null)
                return;

            BleDeviceDetailPage deviceDetailPage = new BleDeviceDetailPage(
                new BleDeviceDetailPageViewModel(bluetoothService, blePeripheral));
            // The page is pushed onto the current Detail's stack, so going back returns to the
            // scan results.
            await Detail.Navigation.PushAsync(deviceDetailPage);
        }



        /// <summary>
        /// Aufgerufen von der Ergebnisseite nach, um einen Pull Request an ein Traceable Device zu senden
        /// </summary>
        public async Task NavigateToDownloadTrip(BluetoothService bluetoothService, BlePeripheralViewModel blePeripheral)
        {
            if (Detail == null)
                return;

            BluetoothTripUploadPage tripUploadPage = new BluetoothTripUploadPage(
                new BluetoothTripUploadPageViewModel(bluetoothService, blePeripheral));
            await Detail.Navigation.PushAsync(tripUploadPage);
        }



        /// <summary>
        /// Geht in der Navigationshierarchie eine Seite nach oben
        /// </summary>
        public async Task PopCurrentView()
        {
            if (Detail == null)
                return;

            await Detail.Navigation.PopAsync();
        }



        /// <summary>
        /// Schließt das Seitenmenü, in Menüseite wird anschließend zu gewünschtem Punkt navigiert.
        /// </summary>
        public async Task CloseMenu()
        {
            //Android
            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(100);

            // On Android this runs only after the 100 ms delay; other platforms hide the menu at
            // once.
            IsPresented = false;
        }
    }
}
