/*
 * Runs the Android push flow against Firebase, the notification hub and Play Services. A refreshed
 * Firebase token is registered with the hub, tagged with the logged-in user's ID, and logging out
 * removes that registration. Missing Play Services make the push service show an error dialog on
 * its activity. Each incoming message is posted as a notification under the number after the one
 * kept in shared preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Common.Push;
using Common.Push.Droid;
using Firebase.Iid;
using Firebase.Messaging;
using WindowsAzure.Messaging;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Push.Tests
{
    // The stand-ins keep one app's state per process, so these tests run one after another in one class.
    public class PushTests
    {
        /// <summary>
        /// An empty activity; the notification's content intent is checked against its type.
        /// </summary>
        private class MainActivity : FormsAppCompatActivity
        {
        }

        /// <summary>
        /// Supplies the abstract notification settings; only Title is asserted below.
        /// </summary>
        private class MessagingService : BaseAppFirebaseMessagingService
        {
            protected override Type MainActivityType => typeof(MainActivity);
            protected override string Ticker => "ticker";
            protected override string Title => "Alarm";
            protected override int SmallIconResourceId => 7;
        }

        /// <summary>
        /// Each test uses its own hub name, so this finds only that test's registration.
        /// SingleOrDefault yields null once none is left and throws if two registrations share the
        /// name.
        /// </summary>
        private static Registration HubRegistration(string hubName) =>
            NotificationHub.Registrations.SingleOrDefault(r => r.NotificationHubPath == hubName);

        [Fact]
        public async Task TokenRefreshAndLoginRegisterTheTokenTaggedWithTheUser()
        {
            PushService.Current = new AndroidPushService(new MainActivity(), "hub-login", "Endpoint=sb://localhost/");
            // The assertion below expects this exact token as the registration's push handle, so
            // it is issued before the refresh.
            var token = FirebaseInstanceId.Instance.IssueToken();
            new AppFirebaseInstanceIdService().OnTokenRefresh();

            await PushService.Current.NotificationHubService.UpdateLoggedInUser(42);

            var registration = HubRegistration("hub-login");
            Assert.Equal(token, registration.PNSHandle);
            // The user ID is registered as a single decimal-string tag.
            Assert.Equal(new[] { "42" }, registration.Tags);
        }

        [Fact]
        public async Task LogoutUnregisters()
        {
            FirebaseInstanceId.Instance.IssueToken();
            var hub = new AndroidNotificationHubService("hub-logout", "Endpoint=sb://localhost/");
            // Logging in first creates the registration that the logout must remove.
            await hub.UpdateLoggedInUser(5);

            await hub.UpdateLoggedInUser(null);

            Assert.Null(HubRegistration("hub-logout"));
        }

        [Fact]
        public void MissingPlayServicesShowTheirDialog()
        {
            var activity = new MainActivity();
            GoogleApiAvailability.Instance.Status = ConnectionResult.ServiceMissing;
            try
            {
                new AndroidPushService(activity, "hub-dialog", "Endpoint=sb://localhost/");
            }
            finally
            {
                // Reset in finally so that later tests in the same process see Play Services as
                // available even if the constructor throws.
                GoogleApiAvailability.Instance.Status = ConnectionResult.Success;
            }

            // The dialog goes to the activity passed to the constructor, and its message matches
            // the status set above.
            Assert.Equal("SERVICE_MISSING", activity.ShownDialogs.Single().Message);
        }

        // Delivers a message after the given last notification number and returns the notification
        // posted under the next one.
        private static Notification Deliver(int lastNumber, int expectedId, Dictionary<string, string> data)
        {
            new AndroidPushService(new MainActivity(), "hub-message", "Endpoint=sb://localhost/");
            var service = new MessagingService();
            // Commit writes synchronously, so the stored number is in place before the message is
            // handled; the preferences file is named after the activity type.
            service.GetSharedPreferences(nameof(MainActivity), FileCreationMode.Private).Edit()
                .PutInt("commonPushDroidNotificationNumber", lastNumber).Commit();

            service.OnMessageReceived(new RemoteMessage(data));

            var manager = (NotificationManager)service.GetSystemService(Context.NotificationService);
            return manager.Notifications[expectedId];
        }

        [Fact]
        public void AMessageBecomesAnAlarmNotificationThatOpensTheActivity()
        {
            // The last number is 100, so the message is posted as notification 101.
            var notification = Deliver(100, 101,
                new Dictionary<string, string> { ["message"] = "Freezer too warm", ["deviceId"] = "12" });

            Assert.Equal("my_notification_channel", notification.ChannelId);
            Assert.Equal("Alarm", notification.Title);
            Assert.Equal("Freezer too warm", notification.Text);
            // The notification uses the system alarm alert sound.
            Assert.Equal("content://settings/system/alarm_alert", notification.Sound.ToString());
            Assert.Equal(typeof(MainActivity), notification.ContentIntent.Intent.Component);
            // The deviceId data entry travels to the opened activity as an intent extra.
            Assert.Equal("12", notification.ContentIntent.Intent.Extras["deviceId"]);
        }

        [Fact]
        public void AMessageWithoutTextIsStillShown()
        {
            var notification = Deliver(200, 201, new Dictionary<string, string> { ["deviceId"] = "3" });

            // With no "message" entry the notification is still posted, with null text.
            Assert.Null(notification.Text);
            Assert.Equal("3", notification.ContentIntent.Intent.Extras["deviceId"]);
        }

        [Fact]
        public void TheNotificationNumberWrapsToOneAfterTheLargest()
        {
            // After int.MaxValue the next number is 1, not an overflowed negative value or 0.
            var notification = Deliver(int.MaxValue, 1, new Dictionary<string, string> { ["message"] = "wrapped" });

            Assert.Equal("wrapped", notification.Text);
        }
    }
}
