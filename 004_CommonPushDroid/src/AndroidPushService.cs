/*
 * Sets up Android push support around a Notification Hubs service. The constructor hands a new hub
 * service to the base class. It then checks Google Play services against the given activity and
 * creates the notification channel that incoming messages are posted on. OnResume repeats the Play
 * services check, so the dialog can appear again each time the activity resumes.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using WindowsAzure.Messaging;
using Xamarin.Forms.Platform.Android;

namespace Common.Push.Droid
{
    public class AndroidPushService : PushService
    {
        /// <summary>
        /// The messaging service builds every notification with this id, so it must match the
        /// channel created below.
        /// </summary>
        internal const string NotificationChannelId = "my_notification_channel";
        private readonly FormsAppCompatActivity _activity;

        [Obsolete("Might not be necessary in the future.")]
        public AndroidPushService(FormsAppCompatActivity activity, string notificationHubName,
            string listenConnection)
            : base(new AndroidNotificationHubService(notificationHubName, listenConnection))
        {
            _activity = activity;
            // A failed check only shows a dialog, so construction still goes on to create the
            // channel.
            TryDisplayDialogIfPlayServicesUnavailable();
            CreatePushNotificationChannel();
        }

        public void OnResume()
        {
            TryDisplayDialogIfPlayServicesUnavailable();
        }

        private void TryDisplayDialogIfPlayServicesUnavailable()
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(_activity);

            // Errors the user cannot resolve pass silently, with no dialog and no exception.
            if (resultCode != ConnectionResult.Success &&
                GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
            {
                var dialog = new AlertDialog.Builder(_activity);
                dialog.SetMessage(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                dialog.SetTitle("Error");
                dialog.Create().Show();
            }
        }

        private void CreatePushNotificationChannel()
        {
            // On devices below API 26 the method returns early and creates no channel.
            var sdkInt = Build.VERSION.SdkInt;

            // notification channels are only available on versions 26 and higher
            if (sdkInt < BuildVersionCodes.O)
            {
                return;
            }

            // create android channel from NotificationChannel class
            var channel = new NotificationChannel(NotificationChannelId,
                "All Notifications",
                NotificationImportance.Default)
            {
                Description = "All push messages appear in this channel"
            };

            // register notification channel in the service
            var manager =
                (NotificationManager)_activity.GetSystemService(Context.NotificationService);
            // The channel is registered through the activity's system service, so an activity is
            // needed before any notification on this id can appear on API 26 and up.
            manager.CreateNotificationChannel(channel);
        }
    }
}
