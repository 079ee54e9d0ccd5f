/*
 * End-to-end tests drive the whole app through AppHost: starting up, the menu, scanning,
 * configuring a logger, downloading a trip and sharing its report. Each test builds a fresh host
 * from logger text. It acts by tapping or typing where given text appears and waits until expected
 * text appears on the screen. Results are checked through page types, binding-context view models,
 * the adapter's stored logger bytes and the files handed to the share recorder. The download tests
 * also call the report generator and the alarm processor on the downloaded trip, so totals can be
 * checked apart from the report text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Trip;
using Common.Xamarin.Trip.Setting;
using DeviceCloud.Domain;
using TorbeRen.Models;
using TorbeRen.Services;
using TorbeRen.ViewModels;
using TorbeRen.Views;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    public class StartAndMenuTests
    {
        [Fact]
        public void StartOpensTheMenuAndTheScanPage()
        {
            var app = new AppHost();

            // The main page is a master-detail page with the menu as master, and its detail starts
            // on the scanning page.
            var main = Assert.IsType<MainPage>(app.Session.App.MainPage);
            Assert.IsType<MenuPage>(main.Master);
            Assert.IsType<BluetoothDeviceScanningPage>(app.View.CurrentPage);
            app.WaitForScreen("CC6537-123456");
        }

        [Fact]
        public void MenuSwitchesTheDetailAndReturnsToTheCachedPage()
        {
            var app = new AppHost();
            // The page instance is kept so the test can later check that the menu returns to this
            // same object rather than a newly built one.
            var scanPage = app.View.CurrentPage;

            app.Menu("About");
            Assert.IsType<AboutPage>(app.View.CurrentPage);
            var screen = app.WaitForScreen("Version: 1.0.0");
            Assert.Contains("Build: ", screen);
            Assert.Contains("Copyright", screen);
            // IsPresented is read inside Session.Run. Its being false shows that choosing a menu
            // item also closes the menu.
            Assert.False(app.Session.Run(() => ((MainPage)app.Session.App.MainPage).IsPresented));

            app.Menu("Configure Datalogger");
            Assert.Same(scanPage, app.View.CurrentPage);
        }

        [Fact]
        public void AboutShowsTheVersionAndLocksPortraitOnATablet()
        {
            // The tablet idiom is the case in which the About page asks for portrait.
            var app = new AppHost(idiom: TargetIdiom.Tablet);

            app.Menu("About");

            var main = (MainPage)app.Session.App.MainPage;
            // The detail is a NavigationPage, and its current page is read inside Session.Run,
            // like the other reads of page state here.
            var about = app.Session.Run(() => ((NavigationPage)main.Detail).CurrentPage);
            Assert.IsType<AboutPage>(about);
            // The list must hold exactly one entry, so no other orientation request may happen
            // between start-up and opening About.
            Assert.Equal(new[] { "portrait" }, app.Orientation);
            var version = typeof(AppHost).Assembly.GetName().Version;
            var model = (AboutPageViewModel)about.BindingContext;
            Assert.Equal("Version: " + version.ToString(3), model.Version);
        }
    }

    public class ScanTests
    {
        [Fact]
        public void ScanListsOnlyLoggersNamedCc()
        {
            // An extra logger is added whose name doesn't begin with CC. It must not be listed,
            // while the CC logger from the sample text still is.
            var app = new AppHost(AppHost.Logger + "[logger]\nname = XT1000-5\naddress = C4:7C:8D:6A:21:F9\n");

            var screen = app.WaitForScreen("Devices In Range", 30);
            Assert.Contains("CC6537-123456", screen);
            Assert.Contains("Data Logging Hygrometer", screen);
            Assert.DoesNotContain("XT1000-5", screen);
        }

        /// <summary>
        /// Each case replaces the whole logger text instead of appending to it. The third case
        /// therefore has only one logger, and that logger is out of range.
        /// </summary>
        [Theory]
        [InlineData("bluetooth = off\n", "Bluetooth Not Enabled")]
        [InlineData("scan = fail\n", "Start Scan Error")]
        [InlineData("[logger]\nname = CC6535-1\ninrange = no\n", "No Devices Found")]
        public void EachScanOutcomeShowsItsState(string file, string shown)
        {
            var app = new AppHost(file);

            app.WaitForScreen(shown, 30);
        }

        [Fact]
        public void StopEndsTheScanAndKeepsTheList()
        {
            var app = new AppHost();
            app.WaitForScreen("CC6537-123456");

            // After the stop icon is tapped, the found logger must stay listed, the scanning label
            // must go, and the prompt to tap the other icon must appear.
            Assert.True(app.View.Tap("icon:f410"));

            var screen = app.WaitForScreen("CC6537-123456");
            Assert.DoesNotContain("Scanning for Devices", screen);
            Assert.Contains("Tap \"icon:f2f1\"", screen);
        }

        [Fact]
        public void FailedConnectionShowsConnectionError()
        {
            // "connects = no" makes the connection fail. The app then shows the error and stays on
            // the scanning page.
            var app = new AppHost(AppHost.Logger + "connects = no\n");

            app.Connect();

            app.WaitForScreen("Connection Error", 30);
            Assert.IsType<BluetoothDeviceScanningPage>(app.View.CurrentPage);
        }
    }

    public class ConfigureTests
    {
        [Fact]
        public void ConfigureIdentifiesReadsSavesAndReadsBack()
        {
            // One connection reads the configuration, changes four options and saves. A second
            // connection reads the saved options back.
            var app = new AppHost();
            app.Connect();

            var screen = app.WaitForScreen("Configuration Read");
            Assert.Contains("Serial Number: 123456", screen);
            Assert.Contains("Battery: 87%", screen);
            Assert.Contains("Humidity: 45.2%", screen);
            Assert.Contains("\"Immediate Start\" (x)", screen);

            app.View.Tap("Push Button Start");
            app.View.Tap("Push Button Stop");
            app.View.Tap("Stop When Full");
            app.View.Tap("°F");
            app.View.Tap("Save");
            app.WaitForScreen("Configuration Saved");
            // Only the bits under the mask are compared, so other bits of the stored status byte
            // can change without failing this check.
            Assert.Equal(0b00100101, app.Adapter.Loggers[0].Configuration[0] & 0b00101111);

            // After Back, the earlier scan has already ended, so the scan icon must be tapped
            // again before the logger can be connected a second time.
            app.View.Back();
            app.View.Settle();
            Assert.IsType<BluetoothDeviceScanningPage>(app.View.CurrentPage);
            app.WaitForScreen("Tap \"icon:f2f1\"", 30); // the first scan has ended; scan again
            app.View.Tap("icon:f2f1");
            app.Connect();
            screen = app.WaitForScreen("Configuration Read");
            Assert.Contains("\"Push Button Start\" (x)", screen);
            Assert.Contains("\"Push Button Stop\" (x)", screen);
            Assert.Contains("\"Stop When Full\" (x)", screen);
            Assert.Contains("\"°F\" (x)", screen);
            // The limit is converted as 8 × 9 / 5 + 32 = 46.4.
            Assert.Contains("\"46.4\"", screen); // channel 2's 8 °C high limit shown in °F
        }
    }

    public class DownloadTests
    {
        /// <summary>
        /// "Download Trip" is chosen before connecting, so the tap on the logger opens the upload
        /// page. The helper waits up to 60 seconds for the download and returns the upload page's
        /// view model.
        /// </summary>
        private static (AppHost, BluetoothTripUploadPageViewModel) Download(string logger = AppHost.Logger)
        {
            var app = new AppHost(logger);
            app.Menu("Download Trip");
            app.Connect();
            app.WaitForScreen("Trip Download Successful", 60);
            return (app, (BluetoothTripUploadPageViewModel)app.View.CurrentPage.BindingContext);
        }

        [Fact]
        public void DownloadThenSendReportSharesAPdf()
        {
            var (app, model) = Download();
            var trip = model.CommunicationController.Trip;
            // The span runs from the first reading to the last one in the sample text, 08:00 to
            // 08:45.
            Assert.Equal((new DateTime(2026, 12, 20, 8, 0, 0), new DateTime(2026, 12, 20, 8, 45, 0)), (trip.StartDate, trip.EndDate));
            // The sample text has four readings with two channels each, so 4 × 2 = 8 points.
            Assert.Equal(8, trip.TripUploadData.Count);

            // The text field is found by its placeholder text.
            app.View.Type("Enter an Optional Trip Name", "Cold chain 7");
            app.View.Tap("Send Report");

            app.WaitForScreen("Report Completed", 60);
            // Exactly one file must reach the share recorder. It must be in the recorder's
            // directory, its name must end with the serial and ".pdf", and it must begin with the
            // PDF header bytes.
            var file = Assert.Single(app.Shared.Opened);
            Assert.Equal(app.Shared.PdfDirectory, Path.GetDirectoryName(file));
            Assert.EndsWith(" 123456.pdf", file);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
            Assert.Equal("Cold chain 7", model.UserOptions.TripName);
        }

        [Fact]
        public void ReportSectionsFollowTheirSwitchesAndAlarmsAreSummedPerChannel()
        {
            // In °F, with one more reading after the 08:45 clear.
            var (_, model) = Download(AppHost.Logger.Replace("unit = C", "unit = F") + "reading = 2026-12-20 09:00 46.1 6.0\n");
            var controller = model.CommunicationController;
            // GenerateReportData is private and static, so it is reached by reflection. Its four
            // arguments are the trip, a list of exception lines, the controller and the options.
            // If it is renamed, GetMethod returns null and the call fails, and a changed parameter
            // list makes Invoke throw.
            var generate = typeof(TripReportGenerator).GetMethod("GenerateReportData", BindingFlags.NonPublic | BindingFlags.Static);
            string Report(ReportOptions options) =>
                (string)generate.Invoke(null, new object[] { controller.Trip, new List<string> { "Packet 3 repeated" }, controller, options });

            var all = Report(new ReportOptions { IncludeAlarms = true, IncludeAlarmDetails = true, IncludeExceptions = true, IncludeSignatureLine = true, IncludeDeviceSettings = true });
            // Each listed section must appear when its switch is on and disappear when it is off.
            // The "all" options leave SortChannels at its default, and the "none" options leave
            // IncludeAlarmDetails at its default.
            var none = Report(new ReportOptions { IncludeAlarms = false, IncludeExceptions = false, IncludeSignatureLine = false, IncludeDeviceSettings = false, SortChannels = false });
            foreach (var section in new[] { "DEVICE SETTINGS DURING TRIP", "ALARM EVENTS", "ALARM SUMMARY", "TRIP DOWNLOAD EXCEPTIONS", "Packet 3 repeated", " Dated" })
            {
                Assert.Contains(section, all);
                Assert.DoesNotContain(section, none);
            }
            // The high alarm's 8.6 °C is printed in °F, and its period ends at the 08:45 clear.
            Assert.Matches(@"08:30 AM +47\.50F +Temperature", all.Substring(all.IndexOf("ALARM EVENTS")));
            Assert.Contains("\nAbove Maximum (alarm event): 12/20/2026 08:30 AM 47.50F\n - 12/20/2026 08:45 AM 45.00F, 15 minutes\n", all);
            // Each line, with trailing spaces removed, must fit in 82 characters. The failing line
            // is passed as the message.
            Assert.All(all.Split('\n'), line => Assert.True(line.TrimEnd().Length <= 82, line));
            var single = Report(new ReportOptions());
            var doubled = Report(new ReportOptions { DoubleSpaceReport = true });
            // Double spacing must add at least one line per data point. With five readings over
            // two channels, that is at least 10 more lines than the single-spaced report.
            Assert.True(doubled.Count(c => c == '\n') >= single.Count(c => c == '\n') + controller.Trip.TripUploadData.Count);

            // The processor runs on the same downloaded trip, so the alarm totals are checked
            // directly instead of through the report text.
            var processor = new TripDataAlarmProcessor(controller.Trip);
            processor.CalculateAlarmSummaries();
            var channels = processor.TripAlarmEvents.AlarmChannels.ToDictionary(c => c.Channel);
            // Channel 2: the logger's high alarm at 08:30, cleared at 08:45.
            Assert.Equal(TimeSpan.FromMinutes(15), channels["sensor2"].DurationOfAlarmFromEvents);
            // The high event at 08:30 is closed by the clear at 08:45, so the period is 08:45 −
            // 08:30 = 15 minutes.
            Assert.Equal(TimeSpan.FromMinutes(15), channels["sensor2"].TotalTimeAlarmExceededMaximum);
            // Channel 1: no alarm event, but 25 % at 08:15 is under its 30 % low limit until 08:30.
            Assert.Equal(TimeSpan.FromMinutes(15), channels["sensor1"].DurationOfAlarmOutsideOfEvents);
            Assert.Equal(TimeSpan.FromMinutes(15), channels["sensor1"].TotalTimeAlarmExceededMinimum);
        }

        [Fact]
        public void EventPeriodsEndAtTheirOwnChannelsNextEvent()
        {
            // The helper builds an event at the given minute past 08:00 on the trip's day.
            DeviceAlarmViewModel Event(int minute, string channel, AlarmState state, string value) =>
                new DeviceAlarmViewModel { Timestamp = new DateTime(2026, 12, 20, 8, minute, 0), Channel = channel, AlarmState = state, AlarmData = value };
            // Newest first, as the logger sends them: the channels interleave, and channel 2's
            // second high alarm turns low with no clear.
            var trip = new TripViewModel
            {
                EndDate = new DateTime(2026, 12, 20, 9, 0, 0),
                Settings = new ObservableCollection<TripSettingViewModel>
                {
                    new TripSettingViewModel { ChannelName = "sensor1", DataType = "Humidity", Min = 30, Max = 60 },
                    new TripSettingViewModel { ChannelName = "sensor2", DataType = "Temperature", Min = 2, Max = 8 }
                },
                TripUploadData = new(),
                TripUploadEvents = new ObservableCollection<DeviceAlarmViewModel>
                {
                    Event(50, "sensor2", AlarmState.AL_MIN, "1"), Event(40, "sensor2", AlarmState.AL_MAX, "9"),
                    Event(30, "sensor1", AlarmState.AL_MIN_NORM, "35"), Event(20, "sensor2", AlarmState.AL_MAX_NORM, "7"),
                    Event(10, "sensor1", AlarmState.AL_MIN, "20"), Event(0, "sensor2", AlarmState.AL_MAX, "9")
                }
            };

            // The processor is run on a hand-built trip, with no download involved.
            var processor = new TripDataAlarmProcessor(trip);
            processor.CalculateAlarmSummaries();

            var periods = processor.TripAlarmEvents.AlarmChannels.ToDictionary(c => c.Channel,
                c => c.Measurements.Select(m => $"{m.ConditionType} {m.ConditionStarted:HH:mm}-{m.ConditionEnded:HH:mm} {m.ConditionEndedValue}"));
            // On channel 2, the 08:00 high period ends at 08:20, the channel's own next event, and
            // the channel-1 event at 08:10 is skipped. The 08:40 high period ends at the low event
            // at 08:50 and takes its value 1. That last low event has no later event, so it ends
            // at the trip's end, 09:00, and keeps its own value.
            Assert.Equal(new[] { "ExceededMaximumValue 08:00-08:20 7", "ExceededMaximumValue 08:40-08:50 1", "ExceededMinimumValue 08:50-09:00 1" }, periods["sensor2"]);
            // The channel-1 low event at 08:10 ends at its own clear at 08:30 and takes the
            // clear's value 35.
            Assert.Equal(new[] { "ExceededMinimumValue 08:10-08:30 35" }, periods["sensor1"]);
        }
    }
}
