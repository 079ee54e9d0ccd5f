/*
 * Tests for the UI helpers: request handling that shows loading and error dialogs, the time-zone
 * action sheet, a shared loading indicator, number-cleaning string transforms, selectable list
 * items and wiring a page to its view model. Each test instance first sets up a new Forms
 * Application and installs a fresh RecordingDialogs sink. The dialog tests then assert against the
 * sink's event log and stored alerts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BridaRa.Helper;
using Common.Xamarin;
using Common.Xamarin.TimeZone;
using Common.Xamarin.UserDialogs;
using Common.Xamarin.Utils;
using Refit;
using Xamarin.Forms;
using Xunit;

namespace Common.Tests
{
    public class UiHelperTests
    {
        private readonly RecordingDialogs _dialogs;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a new Application
        /// and an empty dialog log.
        /// </summary>
        public UiHelperTests()
        {
            FormsFixture.NewApplication();
            _dialogs = RecordingDialogs.Install();
        }

        [Fact]
        public async Task RequestShowsLoadingThenTheServerError()
        {
            // A 400 response whose JSON body holds an error field lets the test check that the
            // field's value becomes the alert message.
            var response = new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                Content = new StringContent("{\"error\":\"invalid_grant\"}")
            };
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/");
            var apiException = await ApiException.Create(request, HttpMethod.Get, response, new RefitSettings());

            // A full-screen indicator adds "loading" and "loaded" around the call, and only then
            // is the error alert shown.
            await UserDialogs.Instance.HandleRequestsAsync(RequestLoadingIndicator.FullScreen, () => throw apiException);

            Assert.Equal(new[] { "loading", "loaded", "alert:" + CommonStringResources.GeneralErrorTitle }, _dialogs.Events);
            Assert.Equal("invalid_grant", _dialogs.Alerts[0].Message);
        }

        [Fact]
        public async Task RequestNetworkFailureShowsNetworkError()
        {
            // With no indicator, no loading events appear, so the log holds just the network
            // alert.
            await UserDialogs.Instance.HandleRequestsAsync(RequestLoadingIndicator.None, () => throw new HttpRequestException());

            Assert.Equal(new[] { "alert:" + CommonStringResources.RequestError_Network_Title }, _dialogs.Events);
        }

        [Fact]
        public async Task RequestOtherFailureShowsUnexpectedError()
        {
            await UserDialogs.Instance.HandleRequestsAsync(RequestLoadingIndicator.None, () => throw new InvalidOperationException());

            Assert.Equal(CommonStringResources.RequestError_Unexpected_Message, _dialogs.Alerts[0].Message);
        }

        [Fact]
        public void TimeZoneSheetReportsTheChosenZone()
        {
            // Picks the fourth option, so the callback should get index 3 together with the
            // matching zone text.
            _dialogs.ActionSheetChoice = 3;
            (int, string) chosen = default;

            UserDialogs.Instance.TimeZoneActionSheet((index, text) => chosen = (index, text));

            Assert.Equal((3, DeviceCloudTimeZone.TimeZones[3]), chosen);
        }

        [Fact]
        public async Task LoadingContextStopsOnlyAfterTheLastOperationEvenWhenOneThrows()
        {
            var context = new IncrementingLoadingContext();
            var events = new List<string>();
            var first = new TaskCompletionSource<bool>();

            // The first operation stays pending until its TaskCompletionSource is completed, which
            // keeps the shared indicator running.
            var running = context.ShowLoadingAsync(() => events.Add("start"), () => events.Add("stop"), () => first.Task);
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                context.ShowLoadingAsync(() => events.Add("start"), () => events.Add("stop"), () => throw new InvalidOperationException()));
            // The second operation throws while the first is still running, yet start was recorded
            // only once and stop not at all.
            Assert.Equal(new[] { "start" }, events);

            first.SetResult(true);
            // Stop is recorded once, and only after the last running operation has finished.
            await running;
            Assert.Equal(new[] { "start", "stop" }, events);
        }

        [Fact]
        public void StringTransformCleansNumbersInOrder()
        {
            var builder = new StringTransformBuilder().IsNumber().RangeClamp(() => 0, () => 100).Round();

            // "abc" is not a number and comes out as "0", 150.4 is clamped to 100, and 42.5 comes
            // out as 43.
            Assert.Equal("0", builder.Transform("abc"));
            Assert.Equal("100", builder.Transform("150.4"));
            Assert.Equal("43", builder.Transform("42.5"));

            // Each step reads the one before it in a culture with decimal commas.
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, "42,5" must pass the number check and the clamp and keep its decimal
            // comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("42,5", new StringTransformBuilder().IsNumber().RangeClamp(() => 0, () => 100).Transform("42,5"));
            }
            finally
            {
                // Restores the culture even if the assertion fails, so later tests parse numbers
                // as before.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SelectableItemIconAndColourFollowSelection()
        {
            // The icons are static and shared by all items, so they are set before the item is
            // built.
            SelectableItem.IconChecked = "x";
            SelectableItem.IconUnchecked = "o";
            SelectableItem.IconRadioSelected = "(x)";
            SelectableItem.IconRadioUnselected = "( )";
            var item = new SelectableItem("a");

            item.Selected = true;
            // The item starts in checkbox mode, so a selected item shows IconChecked and the
            // active colour.
            Assert.Equal(("x", item.ActiveColor), (item.SelectionIcon, item.TextColor));

            item.ShowAsCheckbox = false;
            item.Selected = false;
            Assert.Equal(("( )", item.InactiveColor), (item.SelectionIcon, item.TextColor));
        }

        [Fact]
        public void WiredPageForwardsAppearingAndDisappearing()
        {
            var viewModel = new NavigationCounter();
            var page = new ContentPage();

            // Wiring sets the page's BindingContext to the view model and forwards the page's
            // appearing and disappearing events to it.
            page.WireViewModel(viewModel);
            page.SendAppearing();
            page.SendDisappearing();

            Assert.Same(viewModel, page.BindingContext);
            Assert.Equal((1, 1), (viewModel.To, viewModel.From));
        }

        /// <summary>
        /// Counts how many times each navigation hook runs, so the test can check that each event
        /// is forwarded once.
        /// </summary>
        private class NavigationCounter : BaseViewModel
        {
            public int To;
            public int From;
            public override void OnNavigatedTo() => To++;
            public override void OnNavigatedFrom() => From++;
        }
    }
}
