/*
 * These tests run the cloud jobs of AuthenticationService, DataService and UserService against a
 * local server from CloudServerHost. xUnit builds a new instance for each test, so each test gets
 * a freshly seeded server on a free port, and Dispose shuts the server down. Dialogs go to a
 * recording sink, so tests can check the titles and order of alerts, prompts and confirmations.
 * Several results arrive asynchronously, from view models loading in their constructors or from
 * commands, and Until polls for them. Failed calls are checked by their HTTP status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BridaRa.Services;
using BridaRa.Helper;
using BridaRa.ViewModels;
using CloudServer;
using Common.DeviceCloud.APIClient;
using Common.Xamarin;
using Common.Xamarin.Device;
using Common.Xamarin.Device.Alarm;
using Common.Xamarin.Trip;
using Common.Xamarin.Trip.Setting;
using Common.Xamarin.User;
using Common.Xamarin.User.Accounts;
using Common.Xamarin.User.Location;
using Common.Xamarin.User.Preferences;
using DeviceCloud.Domain;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Plugin.Messaging;
using Refit;
using Xamarin.Forms;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// The cloud jobs through DataService, AuthenticationService and UserService, each test on a
    /// fresh stand-in server seeded from its sample data.
    /// </summary>
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// This seeded administrator is the account SignIn uses unless told otherwise.
        /// </summary>
        private const string Admin = "admin@harborfoods.example";
        private readonly WebApplication _server;
        private readonly DeviceCloudClient _client;
        private readonly RecordingDialogs _dialogs;
        /// <summary>
        /// Its phone dialer is cast to PhoneCallTask later, to read the numbers it was asked to
        /// call.
        /// </summary>
        private readonly Messaging _messaging = new Messaging();
        private readonly AuthenticationService _auth;
        private readonly DataService _data;
        private readonly UserService _users;

        public CloudTests()
        {
            FormsFixture.NewApplication();
            _dialogs = RecordingDialogs.Install();
            // Port 0 lets the system choose a free port, and the actual address is read back from
            // Urls.
            _server = CloudServerHost.Start("http://127.0.0.1:0");
            var url = _server.Urls.First();
            _client = new DeviceCloudClient(url);
            _auth = new AuthenticationService(_client.Api, UserDialogs.Instance, _messaging);
            _data = new DataService(url, _client.Api, _auth);
            // The two services refer to each other, so DataService is assigned only after both
            // exist.
            _auth.DataService = _data;
            _users = new UserService(_client.Api, _auth);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.DisposeAsync().AsTask().Wait();
        }

        /// <summary>
        /// Signing in again replaces the session with the other user's. Tests use this to repeat a
        /// call as a non-admin.
        /// </summary>
        private async Task SignIn(string user = Admin, string password = "Admin#2024") =>
            Assert.True(await _auth.GetLoginTokenAsync(user, password));

        /// <summary>
        /// The helper polls up to 500 times, 20 ms apart, which is about 10 seconds. It then
        /// asserts once more, so a condition that becomes true at the end still passes.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        /// <summary>
        /// ThrowsAsync requires exactly ApiException, and the status code of that exception is
        /// returned for comparison.
        /// </summary>
        private static async Task<HttpStatusCode> StatusOf(Func<Task> call) =>
            (await Assert.ThrowsAsync<ApiException>(call)).StatusCode;

        [Fact]
        public async Task SignInLoadsTheUserAndTheModelCatalogAndLogoutDropsTheToken()
        {
            await SignIn();

            Assert.StartsWith("bearer ", _auth.Token.AccessToken);
            Assert.Equal("Ada Marsh", _auth.LoggedInUser.FullName);
            Assert.Equal(3, _data.DeviceModels.Count);
            Assert.Equal("CC-T1", _data.GetDeviceModel("CC-T1").Model);
            // The model lookup is case-sensitive, so a lower-case name finds nothing.
            Assert.Null(_data.GetDeviceModel("cc-t1"));

            _data.Logout();
            Assert.Null(_auth.Token);
        }

        [Fact]
        public async Task SignInErrorsShowTheirDialogs()
        {
            // A wrong password returns false, sets InvalidLogin and shows exactly one alert, which
            // has the login error title.
            Assert.False(await _auth.GetLoginTokenAsync(Admin, "wrong"));
            Assert.True(_auth.InvalidLogin);
            Assert.Equal(CommonStringResources.LoginErrorTitle, _dialogs.Alerts.Single().Title);

            // The expired password prompts for the reset, which the server accepts for a known email.
            Assert.False(await _auth.GetLoginTokenAsync("old@harborfoods.example", "Old#2024"));
            Assert.True(_auth.PasswordExpired);
            Assert.Contains("prompt:" + CommonStringResources.ExpiredEmailTitle, _dialogs.Events);
            // The email here is unknown, so the reset leads to an alert with the general error
            // title. It is shown asynchronously, so the test waits for a second alert.
            _auth.RequestPasswordReset("nobody@nowhere.example");
            await Until(() => _dialogs.Alerts.Count == 2);
            Assert.Equal(CommonStringResources.GeneralErrorTitle, _dialogs.Alerts[1].Title);

            // A suspended account signs in but gets the suspension dialog, whose OK places the call.
            Assert.False(await _auth.GetLoginTokenAsync("owner@dormantlabs.example", "Dormant#2024"));
            Assert.Contains("confirm:" + CommonStringResources.AccountSuspensionTitle, _dialogs.Events);
            // The call is placed only after the confirmation is accepted, and asynchronously, so
            // the test polls the recorded calls.
            var dialer = (PhoneCallTask)_messaging.PhoneDialer;
            await Until(() => dialer.Calls.Count == 1);
            Assert.Equal(CommonStringResources.CompanyPhoneNumber, dialer.Calls[0]);
        }

        [Fact]
        public async Task RegisteredAccountCanSignIn()
        {
            var account = new RegisterAccountViewModel
            {
                CompanyName = "Pier Cafe", FirstName = "Pia", LastName = "Lund", Email = "pia@piercafe.example",
                UserName = "pia@piercafe.example", Password = "Pia#2024", ConfirmPassword = "Pia#2024"
            };

            var user = await _data.RegisterNewAccount(account);

            // The user returned by registration is an admin, and signing in with the new
            // credentials loads the new account.
            Assert.True(user.IsAdmin);
            await SignIn("pia@piercafe.example", "Pia#2024");
            Assert.Equal("Pier Cafe", _auth.LoggedInUser.Account.Name);
        }

        [Fact]
        public async Task UserCallsAddEditAndDeleteOnlyForAnAdmin()
        {
            await SignIn();
            // The seed holds three users in the admin's account.
            Assert.Equal(3, (await _users.GetAllUsers()).Count);

            await _users.AddNewUser(new UserViewModel { Username = "cy@harborfoods.example", Email = "cy@harborfoods.example", FirstName = "Cy", LastName = "Hale", Password = "Cy#2024", ConfirmPassword = "Cy#2024" });
            var added = (await _users.GetAllUsers()).Single(u => u.FirstName == "Cy");
            added.LastName = "Hart";
            await _users.EditUser(added);
            // FullName joins the first name with the edited last name.
            Assert.Equal("Cy Hart", (await _users.GetUser(added.Id)).FullName);

            await _users.DeleteUser(added.Id);
            // After deletion, GetUser fails with 404.
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => _users.GetUser(added.Id)));

            await SignIn("ben@harborfoods.example", "Ben#2024");
            // A non-admin signed in on the same server is refused with 403 when adding a user.
            Assert.Equal(HttpStatusCode.Forbidden, await StatusOf(() => _users.AddNewUser(new UserViewModel { Email = "x@harborfoods.example", Password = "X#2024" })));
        }

        [Fact]
        public async Task UsersPageListsTheAccountForAnAdminAndOnlySelfForOthers()
        {
            await SignIn();
            // The view model starts loading users in its constructor, so the test polls until they
            // arrive.
            var list = new UsersPageViewModel(null, _auth, _data, _users, UserDialogs.Instance);
            await Until(() => list.AllUsers.Count == 3);
            Assert.True(list.AddButtonVisible);

            await SignIn("ben@harborfoods.example", "Ben#2024");
            list = new UsersPageViewModel(null, _auth, _data, _users, UserDialogs.Instance);
            // A non-admin sees only their own entry and no add button.
            await Until(() => list.AllUsers.Count == 1);
            Assert.Equal("ben@harborfoods.example", list.AllUsers[0].Email);
            Assert.False(list.AddButtonVisible);
        }

        [Fact]
        public async Task UsersPageShowsTheApiErrorForAnHtmlErrorPage()
        {
            await SignIn();
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            // A second local server answers every request with a 502 HTML page. It is disposed
            // when the test ends.
            await using var gateway = builder.Build();
            gateway.Run(context =>
            {
                context.Response.StatusCode = 502;
                context.Response.ContentType = "text/html";
                return context.Response.WriteAsync("<html><body>Bad Gateway</body></html>");
            });
            await gateway.StartAsync();
            using var client = new DeviceCloudClient(gateway.Urls.First());

            var list = new UsersPageViewModel(null, _auth, _data, new UserService(client.Api, _auth), UserDialogs.Instance);

            await Until(() => !list.IsRefreshing);
            // The view model must turn the HTML error into exactly one API error alert, with both
            // the message and the title checked.
            Assert.Equal((CommonStringResources.ApiErrorMessage, CommonStringResources.ApiErrorTitle), (_dialogs.Alerts.Single().Message, _dialogs.Alerts.Single().Title));
        }

        private async Task<AddEditUserPageViewModel> OpenForm(UserViewModel user, Func<Task> onSelfDeleted = null)
        {
            // A navigation page with two pages becomes the main page, so the form has a page to
            // leave when it closes.
            var navigation = new NavigationPage(new ContentPage());
            Application.Current.MainPage = navigation;
            await navigation.PushAsync(new ContentPage());
            // The flag is cleared first, so the later wait on it sees only the form's own save.
            RefreshHelpers.NeedToRefreshUsersList = false;
            var form = new AddEditUserPageViewModel(_auth, _users, _data, onSelfDeleted, user);
            form.OnNavigatedTo();
            // OnNavigatedTo starts the load, and the form is ready once it is no longer busy and
            // the user's account has arrived.
            await Until(() => !form.IsBusy && form.SelectedUser.Account != null);
            return form;
        }

        [Fact]
        public async Task UserFormAddsEditsAndDeletesAUser()
        {
            await SignIn();
            var form = await OpenForm(new UserViewModel());
            Assert.Contains(form.CountriesList, c => c.dial_code == "+1");
            var user = form.SelectedUser;
            user.FirstName = "Dee";
            user.LastName = "Moss";
            user.Email = "dee@harborfoods.example";
            user.Password = user.ConfirmPassword = "Dee#2024";
            form.PhoneNumber = "5550123456";
            form.IsAdmin = true;
            (form.CelsiusSelected, form.FahrenheitSelected) = (false, true);
            // The location is chosen by executing the command with the item, as a tap would.
            form.LocationSelected.Execute(form.LocationItems.Single(l => l.Name == "Warehouse"));
            form.EditSaveCommand.Execute(null);
            // The save runs asynchronously, and the refresh flag is the sign that it has finished.
            await Until(() => RefreshHelpers.NeedToRefreshUsersList);
            var added = (await _users.GetAllUsers()).Single(u => u.FirstName == "Dee");
            Assert.True(added.IsAdmin);
            Assert.Contains(added.UserPreferences, p => p.UnitName == "Fahrenheit");
            Assert.Equal("Warehouse", added.UserLocations.Single().Name);

            form = await OpenForm(added);
            form.SelectedUser.LastName = "Moore";
            form.EditSaveCommand.Execute(null);
            await Until(() => RefreshHelpers.NeedToRefreshUsersList);
            Assert.Equal("Dee Moore", (await _users.GetUser(added.Id)).FullName);

            // An admin on the Basic level deletes no one else; a user deletes themselves.
            Assert.False(form.IsDeleteVisble);
            await SignIn("dee@harborfoods.example", "Dee#2024");
            var signedOut = false;
            // The signed-in user edits themselves, so delete is visible. The callback records the
            // sign-out that follows the self-deletion.
            form = await OpenForm(_auth.LoggedInUser, () => { signedOut = true; return Task.CompletedTask; });
            Assert.True(form.IsDeleteVisble);
            form.DeleteCommand.Execute(null);
            await Until(() => signedOut);
            // After deleting themselves, the user can no longer sign in.
            Assert.False(await _auth.GetLoginTokenAsync("dee@harborfoods.example", "Dee#2024"));
        }

        [Fact]
        public async Task DevicesArePagedFilteredVerifiedAndKept()
        {
            await SignIn();
            // With true, pages of two return CC100001, CC100002, then CC100003, CC100005. With
            // false, only CC100004 is returned.
            Assert.Equal(new[] { "CC100001", "CC100002" }, (await _data.GetDevices(2, 1, true)).Select(d => d.SerialNumber));
            Assert.Equal(new[] { "CC100003", "CC100005" }, (await _data.GetDevices(2, 2, true)).Select(d => d.SerialNumber));
            Assert.Equal(new[] { "CC100004" }, (await _data.GetDevices(0, 1, false)).Select(d => d.SerialNumber));
            Assert.Equal(new[] { "CC100001", "CC100002" }, (await _data.GetDevicesForLocationPaginated(100, 0, 1)).Select(d => d.SerialNumber));
            Assert.Equal(5, (await _data.GetDevicesForALocation()).Count);
            // An unknown serial makes GetDevice fail with 404.
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => _data.GetDevice("CC200001")));

            var device = await _data.GetDevice("CC100001");
            Assert.Equal("Freezer A", device.Name);
            Assert.Equal(2, device.DeviceSettings.Count);
            Assert.Equal(AlarmState.MaxAlarmOut, device.DeviceSummary.DeviceAlarmState);

            // Verification succeeds only for the right key. It fails for a wrong key and for a
            // serial that already belongs to a seeded device.
            Assert.True((await _data.VerifyDeviceSerialNumberAndKeyAsync(new DeviceViewModel { SerialNumber = "CC300001", DeviceKey = "K-3001" })).IsValid);
            Assert.False((await _data.VerifyDeviceSerialNumberAndKeyAsync(new DeviceViewModel { SerialNumber = "CC300001", DeviceKey = "K-0000" })).IsValid);
            Assert.False((await _data.VerifyDeviceSerialNumberAndKeyAsync(new DeviceViewModel { SerialNumber = "CC100001", DeviceKey = "K-7F3A" })).IsValid);

            await _data.CreateDeviceAsync(new DeviceViewModel { SerialNumber = "CC300001", DeviceKey = "K-3001", DeviceModelId = 2, Name = "Van", LocationId = 101, LoggingInterval = LoggingInterval.Fifteen });
            var created = await _data.GetDevice("CC300001");
            Assert.Equal(LoggingInterval.Fifteen, created.LoggingInterval);
            created.Name = "Van 2";
            await _data.EditDevice(created);
            Assert.Equal("Van 2", (await _data.GetDevice("CC300001")).Name);

            // Deleting a device deactivates it instead of removing it: GetDevice still finds it,
            // with IsActive false, until it is reactivated.
            await _data.DeleteDevice("CC300001");
            Assert.False((await _data.GetDevice("CC300001")).IsActive);
            await _data.ReactivateDeviceAsync(created);
            Assert.True((await _data.GetDevice("CC300001")).IsActive);
            Assert.Contains("CC300001", (await _data.GetDevicesInUserLocations(0, 1, true)).Select(d => d.SerialNumber));
        }

        [Fact]
        public async Task DeviceDataSettingsSummaryAndPredecessors()
        {
            await SignIn();
            var latest = await _data.GetLatestDeviceData();
            Assert.Equal(4, latest.Count);
            Assert.Equal("-12", latest.Single(s => s.SerialNumber == "CC100001").Channels[0].Reading);
            // Unlike GetDevice, an unknown serial here gives null instead of an exception.
            Assert.Null(await _data.GetLatestDeviceData("CC999999"));

            var day = await _data.GetDeviceDay("CC100001", "1");
            var month = await _data.GetDeviceMonth("CC100001", "1");
            // The day query may return either 24 or 25 points, while the month and year queries
            // each return exactly 48.
            Assert.InRange(day.Count, 24, 25);
            Assert.Equal(48, month.Count);
            Assert.Equal(48, (await _data.GetDeviceYear("CC100001", "1")).Count);
            Assert.Equal(2, (await _data.GetHistoryDeviceData("CC100001", "2", 2)).Count);
            // Every point returned by the day query belongs to the requested channel.
            Assert.All(day, r => Assert.Equal("1", r.Channel));

            Assert.Equal(7, (await _data.GetAllDeviceSettings()).Count);
            Assert.Equal(2, (await _data.GetDeviceSettingsBySerialNumber("CC100001")).Count);
            var summary = await _data.GetDeviceSummary("CC100001");
            Assert.Equal(new[] { "1", "2" }, summary.Select(c => c.Channel));
            Assert.Equal("-12", summary[0].Reading);
            Assert.Equal(2, (await _data.GetPredecessorCandidates("CC-TH2")).Count);
        }

        [Fact]
        public async Task AlarmsArePagedWindowedAndUpdated()
        {
            await SignIn();
            // The history comes in pages of two, with ids ascending across pages.
            Assert.Equal(new long[] { 900, 901 }, (await _data.GetEventHistory("CC100001", 2, 1)).Select(a => a.Id));
            Assert.Equal(new long[] { 902, 903 }, (await _data.GetEventHistory("CC100001", 2, 2)).Select(a => a.Id));
            // The windows widen from one alarm in 24 hours, to two in 30 days, to three in a year.
            Assert.Equal(new long[] { 900 }, (await _data.GetDeviceAlarm24HourFiltered("CC100001", "1")).Select(a => a.Id));
            Assert.Equal(new long[] { 900, 901 }, (await _data.GetDeviceAlarm30DayFiltered("CC100001", "1")).Select(a => a.Id));
            var year = await _data.GetDeviceAlarm1YearFiltered("CC100001", "1");
            Assert.Equal(3, year.Count);

            year[0].Comments = "Door left open";
            await _data.UpdateDeviceAlarm(year[0]);
            // The comment is read back through the first history page of size one.
            Assert.Equal("Door left open", (await _data.GetEventHistory("CC100001", 1, 1))[0].Comments);
        }

        [Fact]
        public async Task LocationsAreCreatedReadUpdatedAndDeleted()
        {
            await SignIn();
            Assert.Equal(new[] { "Cold Room", "Warehouse", "Old Depot" }, (await _data.GetAllLocations()).Select(l => l.Name));
            // The list with transport has one location more than the plain list of three.
            Assert.Equal(4, (await _data.GetCurrentUserLocationsWithTransport()).Count);
            Assert.Equal(2, (await _data.GetLocation(100)).Devices.Count);
            Assert.Equal(3, (await _data.GetAllLocationsWithDevices()).Count);

            await _data.AddNewLocation(new LocationViewModel { Name = "Annex", City = "Bay", IsActive = true });
            var annex = (await _data.GetAllLocations()).Single(l => l.Name == "Annex");
            annex.City = "Cove";
            await _data.EditLocation(annex);
            Assert.Equal("Cove", (await _data.GetLocation(annex.Id)).City);
            await _data.DeleteLocation(annex.Id);
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => _data.GetLocation(annex.Id)));

            await SignIn("ben@harborfoods.example", "Ben#2024");
            // The non-admin's locations leave out one of the locations the admin sees.
            Assert.DoesNotContain("Old Depot", (await _data.GetUserLocations()).Select(l => l.Name));
        }

        [Fact]
        public async Task TripsAreAddedListedSummarizedAndDeleted()
        {
            await SignIn();
            // The start is relative to now, so the trip falls inside recent time windows whenever
            // the test runs.
            var start = DateTime.Now.AddHours(-2);
            // Sent from a phone whose dates read day first.
            var culture = CultureInfo.CurrentCulture;
            // The culture is restored after the upload. The dates read back later must equal the
            // ones sent, which shows the upload doesn't depend on the phone's date format.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            await _data.AddNewTrip(new TripViewModel
            {
                Name = "Night run", SerialNumber = "CC100005", LoggingInterval = 5, DeviceModelId = 3, LocationId = 103,
                StartDate = start, EndDate = start.AddHours(1), IsAlarmEnabled = true,
                Settings = new ObservableCollection<TripSettingViewModel> { new TripSettingViewModel { ChannelName = "sensor1", DataType = "Temperature", Min = 0, Max = 8 } },
                TripUploadData = new ObservableCollection<DeviceDataVm>
                {
                    new DeviceDataVm { SerialNumber = "CC100005", Channel = "1", Data = 4.5, Timestamp = start },
                    new DeviceDataVm { SerialNumber = "CC100005", Channel = "2", Data = 60, Timestamp = start }
                },
                TripUploadEvents = new ObservableCollection<DeviceAlarmViewModel> { new DeviceAlarmViewModel { SerialNumber = "CC100005", Channel = "1", AlarmState = AlarmState.MaxAlarmIn, AlarmData = "9.0", Timestamp = start } }
            });
            CultureInfo.CurrentCulture = culture;

            // The seeded trip is listed before the new one.
            Assert.Equal(new[] { "Harbor run", "Night run" }, (await _data.GetAllTrips()).Select(t => t.Name));
            var trip = (await _data.GetAllTripsLite()).Single(t => t.Name == "Night run");
            Assert.Equal((start, start.AddHours(1)), (trip.StartDate, trip.EndDate));
            // The channel name "sensor1" is shown as "Channel 1".
            Assert.Equal("Channel 1", trip.Settings.Single().AdjustedChannelName);
            // The curve for channel 1 holds only that channel's point, 4.5, and not channel 2's
            // 60.
            Assert.Equal(new[] { 4.5 }, (await _data.GetTripCurveData(trip.Id, "1")).Select(r => r.Data));
            var uploaded = (await _data.GetTripEventHistory(trip.TripUploadEventsUrl)).Single();
            Assert.Equal((AlarmState.MaxAlarmIn, "9.0"), (uploaded.AlarmState, uploaded.AlarmData));
            var summary = await _data.GetTripSummary(trip.Id);
            // The summary counts both uploaded points and the one event.
            Assert.Equal(2, summary.DataPointCount);
            Assert.Equal(1, summary.AlarmEventCount);

            await _data.DeleteTrip(trip);
            Assert.Equal(new[] { "Harbor run" }, (await _data.GetAllTrips()).Select(t => t.Name));
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => _data.GetTripSummary(trip.Id)));
        }

        [Fact]
        public async Task ReportRequestNeedsASignIn()
        {
            await SignIn();
            await _data.GenerateReport(new Common.Xamarin.Report.ReportRequestViewModel { SerialNumber = "CC100001", Email = Admin });

            // A stale access token makes the Refit calls fail with 401.
            _auth.Token.AccessToken = "bearer stale";
            Assert.Equal(HttpStatusCode.Unauthorized, await StatusOf(() => _data.GetAllLocations()));
            // A rejected trip upload reaches the caller.
            _auth.Token.Raw = "stale";
            // The trip upload fails with HttpRequestException instead of ApiException, and its
            // StatusCode carries the 401.
            var rejected = await Assert.ThrowsAsync<HttpRequestException>(() => _data.AddNewTrip(new TripViewModel { Name = "Night run", SerialNumber = "CC100005" }));
            Assert.Equal(HttpStatusCode.Unauthorized, rejected.StatusCode);
        }

        [Fact]
        public void MappingRulesForUnitsAndLoggingIntervals()
        {
            var fahrenheit = new[] { new UserPreferenceViewModel { DataTypeName = "Temperature", UnitLabel = "F" } };
            var setting = new TripSettingVm { ChannelName = "probe", DataType = "Temperature", Min = -20, Max = 8 }.ToViewModel(fahrenheit);
            // With a Fahrenheit preference for temperature, the limits become −20 × 1.8 + 32 = −4
            // and 8 × 1.8 + 32 = 46.4. The channel name "probe" stays as it is.
            Assert.Equal(-4, setting.AdjustedMin);
            Assert.Equal(46.4, setting.AdjustedMax);
            Assert.Equal("probe", setting.AdjustedChannelName);
            // A humidity limit keeps its value, even when a Fahrenheit preference exists.
            Assert.Equal(8, new TripSettingVm { DataType = "Humidity", Max = 8 }.ToViewModel(fahrenheit).AdjustedMax);

            // A missing logging interval becomes Five, and 20, which LoggingInterval doesn't
            // accept, throws ArgumentException.
            Assert.Equal(LoggingInterval.Five, new DeviceVm { LoggingInterval = null }.ToViewModel().LoggingInterval);
            Assert.Throws<ArgumentException>(() => new DeviceVm { LoggingInterval = 20 }.ToViewModel());
        }
    }
}
