/*
 * Exercises push registration and display end to end: an AndroidPushService is installed as
 * PushService.Current, a token is issued and refreshed, the logged-in user is set, and the hub's
 * registrations are printed. Two messages then go through a minimal
 * BaseAppFirebaseMessagingService subclass, one with text and ids and one with only a device id,
 * and the notifications the activity's notification manager holds are printed with the intents a
 * tap would start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Common.Push;
using Common.Push.Droid;
using Firebase.Iid;
using Firebase.Messaging;
using WindowsAzure.Messaging;
using Xamarin.Forms.Platform.Android;

namespace Libraries.Example
{
    /// <summary>
    /// Registers push and shows two pushed messages through Common.Push and Common.Push.Droid on the Android
    /// stand-ins: the hub stand-in keeps the registration, the notification manager stand-in the notifications.
    /// </summary>
    public static class PushExample
    {
        private const string HubName = "torberen-alarms";
        private const string ListenConnectionString =
            "Endpoint=sb://localhost/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=example";

        /// <summary>
        /// An empty activity: it is the context given to the push service and the type a
        /// notification tap opens.
        /// </summary>
        private class MainActivity : FormsAppCompatActivity
        {
        }

        // The shortest messaging service an app head gives: it names the activity a tap opens.
        private class MessagingService : BaseAppFirebaseMessagingService
        {
            protected override Type MainActivityType => typeof(MainActivity);
            protected override string Ticker => "TorbeRen";
            protected override string Title => "TorbeRen alarm";
            protected override int SmallIconResourceId => 1;
        }

        public static void Run()
        {
            var activity = new MainActivity();
            PushService.Current = new AndroidPushService(activity, HubName, ListenConnectionString);

            // The token is issued before OnTokenRefresh so the refresh has a token to register.
            FirebaseInstanceId.Instance.IssueToken();
            new AppFirebaseInstanceIdService().OnTokenRefresh();
            // Runs after the token's update, so the registration carries both.
            PushService.Current.NotificationHubService.UpdateLoggedInUser(7).GetAwaiter().GetResult();

            Console.WriteLine("Push registrations:");
            foreach (var registration in NotificationHub.Registrations)
            {
                Console.WriteLine($"  hub {registration.NotificationHubPath}: token {registration.PNSHandle}, " +
                                  $"tags {string.Join(",", registration.Tags)}");
            }

            var service = new MessagingService();
            service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string>
            {
                ["message"] = "Freezer 2: temperature above 8.0 °C",
                ["deviceId"] = "1042",
                ["alarmId"] = "77"
            }));
            // The second message has only a device id; the listing below prints "(none)" for a
            // notification whose Text is null.
            service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["deviceId"] = "1042" }));

            // Notifications are read back from the activity's notification manager, keyed by id.
            var manager = (NotificationManager)activity.GetSystemService(Context.NotificationService);
            Console.WriteLine("Notifications:");
            foreach (var pair in manager.Notifications)
            {
                var notification = pair.Value;
                var extras = notification.ContentIntent.Intent.Extras;
                Console.WriteLine($"  #{pair.Key} channel {notification.ChannelId}, title \"{notification.Title}\", " +
                                  $"text \"{notification.Text ?? "(none)"}\", sound {notification.Sound}, " +
                                  $"opens {notification.ContentIntent.Intent.Component.Name}, extras " +
                                  string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)));
            }
        }
    }
}
