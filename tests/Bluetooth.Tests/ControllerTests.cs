/*
 * These tests exercise TraceableDeviceCommunicationController against adapters built from logger
 * text: identifying a logger, reading and saving its configuration, and downloading a trip. The
 * Controller helper builds the adapter, opens a connection through BluetoothService, creates the
 * controller and subscribes it to notifications before returning it. It also keeps the adapter so
 * tests can inspect the bytes written to the logger. Reads and downloads answer through controller
 * events, so each test hooks its event before starting the request and waits with BleHost.Within.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Bluetooth.Xamarin.Controllers;
using Common.Bluetooth.Xamarin.Enums;
using Common.Bluetooth.Xamarin.Models;
using Common.Bluetooth.Xamarin.Services;
using Common.Xamarin.User;
using Common.Xamarin.User.Preferences;
using nexus.protocols.ble;
using Xunit;

namespace Bluetooth.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// Each Controller call replaces this field, so assertions on written bytes refer to the
        /// adapter of the latest controller.
        /// </summary>
        private DataloggerFileAdapter _adapter;

        private async Task<TraceableDeviceCommunicationController> Controller(string text = BleHost.Logger)
        {
            _adapter = BleHost.Adapter(text);
            var service = new BluetoothService(_adapter);
            var controller = await TraceableDeviceCommunicationController.GetController(await BleHost.Connect(service, _adapter), service);
            // The subscription comes before any request, so the logger's answers reach the
            // controller.
            controller.SuscribeToBluetoothNotifications();
            return controller;
        }

        /// <summary>
        /// The handler is attached before the read starts, so a fast answer isn't missed.
        /// TrySetResult is used because the update event can fire more than once.
        /// </summary>
        private static async Task ReadConfiguration(TraceableDeviceCommunicationController controller)
        {
            var updated = new TaskCompletionSource<bool>();
            controller.DeviceConfigurationUpdate += () => updated.TrySetResult(true);
            await controller.ReadCurrentDeviceConfiguration(false);
            await BleHost.Within(updated.Task);
            // The wait keeps the second answer from arriving during the caller's later reads or
            // writes.
            await Task.Delay(200); // the second answer to the doubled request
        }

        [Fact]
        public async Task IdentifyReadsTheDeviceInformation()
        {
            var controller = await Controller();

            Assert.Equal("123456", controller.SerialNumber);
            Assert.Equal("87%", controller.BatteryLevel);
            Assert.Equal("45.2%", controller.Humidity);
            Assert.Equal(2, controller.Channels);
            Assert.Equal("CC6537", controller.Specification.ModelNumber);

            // A second controller reads a negative temperature. The value -5.0 is shown as "-5°C",
            // while 21.5 keeps its decimal as "21.5°C".
            controller = await Controller(BleHost.Logger.Replace("temperature = 21.5", "temperature = -5.0"));
            await ReadConfiguration(controller);
            Assert.Equal("-5°C", controller.Temperature);
        }

        [Fact]
        public async Task ReadConfigurationFillsTheCharacteristic()
        {
            var controller = await Controller();

            await ReadConfiguration(controller);

            var config = controller.ConfigInfoCharacteristic;
            Assert.True(config.ImmediateSelected && config.NeverStopSelected && config.WrapWhenFullSelected && config.CelsiusSelected && config.AlarmEnabledSelected);
            Assert.Equal(15, config.MinutesLoggingSliderValue);
            // The limits come back as strings, in this order: channel-1 low and high, then
            // channel-2 low and high.
            Assert.Equal(new[] { "30", "60", "2", "8" }, new[] { config.CH1Low, config.CH1High, config.CH2Low, config.CH2High }.Select(r => r.Value));
            Assert.Equal("21.5°C", controller.Temperature);
        }

        [Fact]
        public async Task SavedConfigurationIsReadBack()
        {
            var controller = await Controller();
            await ReadConfiguration(controller);
            var config = controller.ConfigInfoCharacteristic;
            // The test moves from immediate start to a delayed start of 1 day and 2 hours and
            // raises channel 2's high limit to 9.5.
            config.ImmediateSelected = false;
            config.DelayedStartSelected = true;
            config.DelayedDays = 1;
            config.DelayedHours = 2;
            config.CH2High = new AlarmReading("9.5");

            await controller.SaveDeviceConfiguration();

            Assert.True(controller.ConfigurationSavedSuccessfully);
            // Saving must also set the logger's clock to today. If the clock was never written,
            // the null date fails the check.
            Assert.Equal(DateTime.Now.Date, _adapter.Loggers[0].Clock?.Date);
            // The flag is cleared in memory, so only the read-back can make it true again.
            config.DelayedStartSelected = false;
            await ReadConfiguration(controller);
            Assert.True(config.DelayedStartSelected);
            Assert.Equal((1, 2, "9.5"), (config.DelayedDays, config.DelayedHours, config.CH2High.Value));
        }

        /// <summary>
        /// Stop mode is set only through NeverStopSelected, and memory mode only through
        /// WrapWhenFullSelected. The other choice of each pair follows from false. The expected
        /// status bytes are compared whole.
        /// </summary>
        [Theory]
        [InlineData(StartMode.ImmediateStart, StopMode.NeverStop, MemoryMode.WrapWhenMemoryFull, 0b00011000)]
        [InlineData(StartMode.PushButtonStart, StopMode.PushButtonStop, MemoryMode.StopWhenMemoryFull, 0b00111101)]
        [InlineData(StartMode.DelayedTimeStart, StopMode.NeverStop, MemoryMode.StopWhenMemoryFull, 0b00011110)]
        public async Task SaveWritesTheStatusByteForEachMode(StartMode start, StopMode stop, MemoryMode memory, int status)
        {
            var controller = await Controller();
            await ReadConfiguration(controller);
            var config = controller.ConfigInfoCharacteristic;
            config.ImmediateSelected = start == StartMode.ImmediateStart;
            config.PushButtonStartSelected = start == StartMode.PushButtonStart;
            config.DelayedStartSelected = start == StartMode.DelayedTimeStart;
            config.NeverStopSelected = stop == StopMode.NeverStop;
            config.WrapWhenFullSelected = memory == MemoryMode.WrapWhenMemoryFull;
            config.DelayedMinutes = 7;

            await controller.SaveDeviceConfiguration();

            var frame = _adapter.Loggers[0].Configuration;
            Assert.Equal(status, frame[0]);
            // The delay minutes are written only for a delayed start, and the rest of the frame
            // must not depend on the modes.
            Assert.Equal(start == StartMode.DelayedTimeStart ? 7 : 0, frame[4]);
            Assert.Equal(new byte[] { 0, 15, 1, 44, 2, 88, 0, 20, 0, 80, 204 }, frame.Skip(5));
        }

        /// <summary>
        /// A "-" leaves channel 1 without a value at 08:15. So seven readings give 7 × 2 − 1 = 13
        /// points, while the data-point count stays 7. The last reading comes after a gap, at
        /// 10:30.
        /// </summary>
        private const string Trip = @"
reading = 2026-12-20 08:00 44.8 4.9
reading = 2026-12-20 08:15 - 5.6
reading = 2026-12-20 08:30 46.0 7.2
reading = 2026-12-20 08:45 47.3 8.6
reading = 2026-12-20 09:00 47.9 9.1
reading = 2026-12-20 09:15 46.5 7.8
reading = 2026-12-20 10:30 44.2 -5.0
event = 2026-12-20 08:45 2 2 8.6
runtime = 0 2 30
alarmtime2 = 1 0 30
";

        /// <summary>
        /// A user with an empty preference list, needed by PrepareTrip before each download.
        /// </summary>
        private static UserViewModel User() => new UserViewModel { UserPreferences = new List<UserPreferenceViewModel>() };

        [Fact]
        public async Task DownloadAssemblesPacketsIntoTheTrip()
        {
            var controller = await Controller(BleHost.Logger + Trip);
            var ended = new TaskCompletionSource<bool>();
            controller.TripUploadEnded += () => ended.TrySetResult(true);
            controller.PrepareTrip(User());

            await controller.StartTripDataDownload();
            await BleHost.Within(ended.Task);

            var trip = controller.Trip;
            Assert.True(controller.HasSuccessfullyUploadedTrip);
            Assert.Equal((new DateTime(2026, 12, 20, 8, 0, 0), new DateTime(2026, 12, 20, 10, 30, 0)), (trip.StartDate, trip.EndDate));
            Assert.Equal(13, trip.TripUploadData.Count);
            // The first three channel-2 values are the last three readings, newest first. This
            // shows the assembled data is ordered from newest to oldest.
            Assert.Equal(new[] { -5.0, 7.8, 9.1 }, trip.TripUploadData.Where(d => d.Channel == "sensor2").Take(3).Select(d => d.Data));
            // Channel 2's value at 08:15 keeps its own timestamp even though channel 1 has no
            // value there.
            Assert.Equal(new DateTime(2026, 12, 20, 8, 15, 0), trip.TripUploadData.Single(d => d.Data == 5.6).Timestamp);
            var alarm = Assert.Single(trip.TripUploadEvents);
            Assert.Equal(("sensor2", "8.6"), (alarm.Channel, alarm.AlarmData));
            // From the text fields, "runtime = 0 2 30" gives 2 hours 30 minutes, and "alarmtime2 =
            // 1 0 30" gives 1 day.
            Assert.Equal((2, 30, 1), (controller.RunTimeAlarmTimePackets.RunTime.Hours, controller.RunTimeAlarmTimePackets.RunTime.Minutes, controller.RunTimeAlarmTimePackets.CH2AlarmTime.Days));
            Assert.Equal(7, controller.RunTimeAlarmTimePackets.DataPointsCount);
        }

        [Fact]
        public async Task AFailedStartLetsTheNextStartDownload()
        {
            var controller = await Controller(BleHost.Logger + Trip);
            var ended = new TaskCompletionSource<bool>();
            controller.TripUploadEnded += () => ended.TrySetResult(true);
            controller.PrepareTrip(User());
            // The connection is closed before the start, so the first attempt fails and marks
            // upload errors.
            await controller.CommunicationService.CloseConnection();

            await controller.StartTripDataDownload();
            Assert.True(controller.HasTripUploadErrors);

            await controller.CommunicationService.OpenConnection(controller.CurrentPeripheral);
            // PrepareTrip is called again before the second start, after the connection is
            // reopened. The ended handler attached earlier still completes the wait.
            controller.PrepareTrip(User());
            await controller.StartTripDataDownload();
            await BleHost.Within(ended.Task);
            Assert.True(controller.HasSuccessfullyUploadedTrip);
        }

        [Fact]
        public async Task StoppedDownloadEndsWithoutATrip()
        {
            var controller = await Controller(BleHost.Logger + Trip);
            var ended = false;
            controller.TripUploadEnded += () => ended = true;
            controller.PrepareTrip(User());

            await controller.StartTripDataDownload();
            // The stop follows the start at once. The 300 ms wait gives any packets already in
            // flight time to arrive before the checks.
            await controller.StopTripDataDownload();
            await Task.Delay(300);

            Assert.True(controller.WasTripCanceled);
            Assert.False(ended);
            Assert.Empty(controller.Trip.TripUploadData);
        }
    }
}
