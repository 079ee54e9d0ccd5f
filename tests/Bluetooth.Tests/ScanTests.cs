/*
 * These tests exercise scanning and connecting through BluetoothService on adapters built from
 * logger text. They cover which names are listed, stopping a scan, an adapter that is switched
 * off, Android's location check, scan and connection failures, and the services listed after a
 * connection. Found devices are checked both in the list StartScan returns and in the
 * MessagingCenter announcements. A subscription to MessagingCenter must be removed after the scan
 * because MessagingCenter is static and shared by all tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Bluetooth.Xamarin.Services;
using Common.Bluetooth.Xamarin.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Bluetooth.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// There are three loggers that must be left out: a name not starting with CC, an empty
        /// name, and a CC logger that is out of range.
        /// </summary>
        private const string Others = @"
[logger]
name = Headphones
address = 10:20:30:40:50:60
[logger]
name =
address = 10:20:30:40:50:61
[logger]
name = CC6535-000777
address = C4:7C:8D:6A:21:F1
inrange = no
";

        [Fact]
        public async Task ScanListsOnlyLoggersNamedCCInRange()
        {
            var service = new BluetoothService(BleHost.Adapter(BleHost.Logger + Others));
            var announced = new List<string>();
            var subscriber = new object();
            // Only messages from StandardSender are collected, each as its "address / name" text.
            MessagingCenter.Subscribe<string, BlePeripheralViewModel>(subscriber, BluetoothService.TraceableDeviceFound, (s, d) => announced.Add(d.AddressAndName), BluetoothService.StandardSender);

            var found = await service.StartScan(1.5);

            MessagingCenter.Unsubscribe<string, BlePeripheralViewModel>(subscriber, BluetoothService.TraceableDeviceFound);
            Assert.Equal("CC6537-123456", Assert.Single(found).DeviceName);
            // Only the in-range CC logger may be announced, and exactly once.
            Assert.Equal(new[] { "C4:7C:8D:6A:21:F0 / CC6537-123456" }, announced);
            Assert.Equal("Data Logging Hygrometer", found[0].Specification.ModelDescription);
        }

        [Fact]
        public async Task StopScanEndsTheScanAndKeepsTheList()
        {
            var service = new BluetoothService(BleHost.Adapter(BleHost.Logger));
            var scan = service.StartScan(30);
            // The wait lets the scan start and find the logger. StopScan must then end the
            // 30-length scan well within the 5 seconds that Within allows.
            await Task.Delay(200);

            service.StopScan();

            await BleHost.Within(scan);
            // Awaiting the scan again returns its list, which still holds the logger found before
            // the stop.
            Assert.Single(await scan);
        }

        [Fact]
        public async Task AdapterThatStaysOffIsNotScanned()
        {
            var service = new BluetoothService(BleHost.Adapter("bluetooth = off\n" + BleHost.Logger));

            // The toggle reports false when the adapter stays off. The scan then returns an empty
            // list instead of throwing.
            Assert.False(await service.ToggleBluetoothAdapter(true));
            Assert.Empty(await service.StartScan(1));
        }

        [Fact]
        public async Task AdapterThatMayBeEnabledIsSwitchedOn()
        {
            var service = new BluetoothService(BleHost.Adapter("bluetooth = off\nenable = yes\n" + BleHost.Logger));

            Assert.True(await service.ToggleBluetoothAdapter(true));
            Assert.True(service.IsBluetoothAdapterEnabled);
        }

        [Fact]
        public async Task WithoutLocationPermissionAndroidShowsTheAlertAndDoesNotScan()
        {
            // The platform is set after the adapter is built, because Adapter resets it to "Test".
            var service = new BluetoothService(BleHost.Adapter("location = Denied\n" + BleHost.Logger));
            BleHost.Platform = Device.Android;
            var dialogs = new DefaultUserDialogsSink();
            // A recording dialog sink replaces the global one, so the test can count the alerts
            // shown.
            UserDialogs.Sink = dialogs;

            Assert.Empty(await service.StartScan(1));
            Assert.Single(dialogs.Shown);
        }

        [Fact]
        public async Task FailingScanThrowsToTheCaller()
        {
            var service = new BluetoothService(BleHost.Adapter("scan = fail\n" + BleHost.Logger));

            // Any exception type passes, as long as it reaches the caller of StartScan.
            await Assert.ThrowsAnyAsync<System.Exception>(() => service.StartScan(1));
        }

        [Fact]
        public async Task ConnectListsServicesAndCharacteristics()
        {
            var adapter = BleHost.Adapter(BleHost.Logger);
            var service = new BluetoothService(adapter);

            var peripheral = await BleHost.Connect(service, adapter);

            Assert.Equal("Connected", peripheral.Connection);
            // The two services are listed in this order, with two characteristics and then one.
            Assert.Equal(new[] { 2, 1 }, peripheral.Services.Select(s => s.Characteristic.Count));
            Assert.True(await service.CloseConnection());
        }

        [Fact]
        public async Task FailedConnectionThrows()
        {
            var adapter = BleHost.Adapter(BleHost.Logger + "connects = no\n");
            var service = new BluetoothService(adapter);

            var failed = await Assert.ThrowsAnyAsync<System.Exception>(() => BleHost.Connect(service, adapter));
            Assert.Contains("ConnectionFailed", failed.Message);

            // Also after a connection to another logger, whose services are not listed instead.
            adapter = BleHost.Adapter(BleHost.Logger + BleHost.Logger.Replace("123456", "654321").Replace("21:F0", "21:F2") + "connects = no\n");
            service = new BluetoothService(adapter);
            await BleHost.Connect(service, adapter);
            // Record.ExceptionAsync returns null when nothing is thrown. The "?." then passes null
            // to Contains, which fails as an assertion.
            failed = await Record.ExceptionAsync(() => BleHost.Connect(service, adapter, 1));
            Assert.Contains("ConnectionFailed", failed?.Message);
        }
    }
}
