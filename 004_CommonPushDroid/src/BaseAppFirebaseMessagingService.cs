/*
 * Turns each incoming Firebase message into a local notification. A subclass supplies the activity
 * to open, the ticker, the title and the icon. The message data becomes extras on the intent that
 * opens that activity. A counter kept in shared preferences gives each notification its own id,
 * and the same value serves as the pending intent request code. Any failure while building or
 * posting is logged and swallowed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Messaging;

namespace Common.Push.Droid
{
    public abstract class BaseAppFirebaseMessagingService : FirebaseMessagingService
    {
        /// <summary>
        /// The last id used is stored under this key, in a private preferences file named after the
        /// main activity type.
        /// </summary>
        private const string LastNotificationIdPreferenceKey = "commonPushDroidNotificationNumber";
        protected abstract Type MainActivityType { get; }
        protected abstract string Ticker { get; }
        protected abstract string Title { get; }
        protected abstract int SmallIconResourceId { get; }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // A payload without a "message" key is still shown, with no text.
            message.Data.TryGetValue("message", out var messageText);
            CreateNotification(Ticker, Title, messageText, message.Data);
        }

        private void CreateNotification(string ticker, string title, string desc,
            System.Collections.Generic.IDictionary<string, string> intentData)
        {
            try
            {
                var notificationPreferences =
                    GetSharedPreferences(MainActivityType.Name, FileCreationMode.Private);
                var notificationNumber =
                    notificationPreferences.GetInt(LastNotificationIdPreferenceKey, 0);
                // Wraps from int.MaxValue back to 1, skipping 0. For example, a stored 41 becomes
                // 42, and a missing key reads as 0 and becomes 1.
                if (notificationNumber == int.MaxValue)
                {
                    notificationNumber = 1;
                }
                else
                {
                    notificationNumber++;
                }

                // Commit writes synchronously, so the next message reads the updated value.
                notificationPreferences.Edit().PutInt(LastNotificationIdPreferenceKey, notificationNumber).Commit();

                var notificationIntent = new Intent(this, MainActivityType);
                // ClearTop closes the activities above an existing instance of the target activity
                // instead of stacking a new one on top.
                notificationIntent.AddFlags(ActivityFlags.ClearTop);
                foreach (var key in intentData.Keys)
                {
                    notificationIntent.PutExtra(key, intentData[key]);
                }

                // A distinct request code for each notification keeps the pending intents apart,
                // so each notification keeps its own extras. OneShot lets each one fire only once.
                var contentIntent = PendingIntent.GetActivity(this, notificationNumber,
                    notificationIntent, PendingIntentFlags.OneShot);

                var builder = new NotificationCompat.Builder(this, AndroidPushService.NotificationChannelId)
                    .SetSmallIcon(SmallIconResourceId)
                    .SetVisibility((int)NotificationVisibility.Public)
                    .SetCategory(NotificationCompat.CategoryAlarm)
                    .SetTicker(ticker)
                    .SetContentTitle(title)
                    .SetContentText(desc)
                    .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights))
                    .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Alarm))
                    .SetAutoCancel(true)
                    .SetContentIntent(contentIntent)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(desc));

                // Because the id changes with every message, a new notification does not replace
                // one still shown, unless the counter wraps or the preferences are cleared.
                NotificationManagerCompat.From(this).Notify(notificationNumber, builder.Build());
            }
            catch (Exception ex)
            {
                Log.Error(nameof(BaseAppFirebaseMessagingService), ex.ToString());
            }
        }
    }
}
