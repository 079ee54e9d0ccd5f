/*
 * Xamarin.Forms application class that sets up the app and exposes shared services through static
 * properties. The constructor adjusts Android page lifecycle events, then registers a Syncfusion
 * license chosen by the version of the loaded Syncfusion assembly. It then loads the XAML, stores
 * the Bluetooth LE adapter it is given, and creates the main page. App Center is started when the
 * app starts.
 */
using System;
using Acr.UserDialogs;
using nexus.protocols.ble;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using TorbeRen.Views;
using Common.Xamarin;
using TorbeRen.Interfaces;
using Syncfusion.Licensing;

namespace TorbeRen
{
    public partial class App : Application
    {
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }
        /// <summary>
        /// Is null whenever the current main page is not a MainPage, because of the "as" cast.
        /// </summary>
        public static MainPage RootPage => Current.MainPage as MainPage;

        public static IUserDialogs SharedDialogs => UserDialogs.Instance;
        public static IBluetoothLowEnergyAdapter SharedBluetoothAdapter { get; private set; }

        public static IShare SharedFileSharingController { get; set; }
        /// <summary>
        /// Reads the application resources, so it only works after InitializeComponent has loaded
        /// them.
        /// </summary>
        public static Color PrimaryColor { get => (Color)Current.Resources["PrimaryColor"]; }

        public App(IBluetoothLowEnergyAdapter adapter)
        {
            // Turns off both Android behaviours, so pages get no Appearing event on resume and no
            // Disappearing event on pause.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat.Application.SendAppearingEventOnResume(
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat.Application.SendDisappearingEventOnPause(On<Xamarin.Forms.PlatformConfiguration.Android>(), false), false);
            var syncfusionVersion = GetInstalledAssemblyVersion("Syncfusion");
            // When no version matches, including the empty string returned when nothing is found,
            // no license is registered.
            if (syncfusionVersion == "17.3.0.14")
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY_17_3");
            }
            else if (syncfusionVersion == "17.2.0.51")
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY_17_2_51");
            }
            else if (syncfusionVersion == "17.2.0.39")
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY_17_2_39");
            }
            else if (syncfusionVersion == "17.1.0.44" || syncfusionVersion == "17.1.0.51")
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY_17_1");
            }

            InitializeComponent();

            // Set before MainPage is built, so the page's constructor can already read the
            // adapter.
            SharedBluetoothAdapter = adapter;

            MainPage = new MainPage();
        }
        
        protected override void OnStart()
        {
            this.StartAppCenter(@"YOUR_APPCENTER_ANDROID_APP_SECRET", @"YOUR_APPCENTER_IOS_APP_SECRET");
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Returns the version of the first loaded assembly whose name contains, or with
        /// partialMatch false equals, the given name.
        /// </summary>
        private string GetInstalledAssemblyVersion(string assemblyName, bool partialMatch = true)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var name = assembly.GetName().Name;
                var version = assembly.GetName().Version;
                var major = version.Major;
                var minor = version.Minor.ToString().Substring(0, 1);
                var build = version.Build;
                var revision = version.Revision;
                var versionString = $"{major}.{minor}.{build}.{revision}";
                if (partialMatch)
                {
                    if (name.Contains(assemblyName))
                    {
                        return versionString;
                    }
                }
                else
                {
                    if (name == assemblyName)
                    {
                        return versionString;
                    }
                }
            }
            return "";
        }
    }
}
