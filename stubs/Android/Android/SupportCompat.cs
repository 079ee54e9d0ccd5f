// Stands in for the Xamarin.Android.Support.Compat binding's Android.Support.V4.App types that
// Common.Push.Droid calls: the notification builder and the compat notification manager.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public const string CategoryAlarm = "alarm";

        public abstract class Style
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            private string _bigText;

            public BigTextStyle BigText(string cs)
            {
                _bigText = cs;
                return this;
            }

            internal override void Apply(Notification notification)
            {
                notification.BigText = _bigText;
            }
        }

        public class Builder
        {
            private readonly Notification _notification = new Notification();
            private Style _style;

            /// <summary>
            /// The context is ignored in this stub, while the support library keeps it for the
            /// app's resources and package.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetVisibility(int visibility)
            {
                _notification.Visibility = visibility;
                return this;
            }

            public Builder SetCategory(string category)
            {
                _notification.Category = category;
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                _notification.TickerText = tickerText;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                _notification.Defaults = defaults;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                _notification.Sound = sound;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                _style = style;
                return this;
            }

            /// <summary>
            /// Every call returns the builder's single Notification, so a second Build gives the
            /// same object and later setter calls change it; the support library builds a new
            /// Notification on each call.
            /// </summary>
            public Notification Build()
            {
                _style?.Apply(_notification);
                return _notification;
            }
        }
    }

    public class NotificationManagerCompat
    {
        private readonly NotificationManager _manager;

        private NotificationManagerCompat(NotificationManager manager)
        {
            _manager = manager;
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        }

        public void Notify(int id, Notification notification)
        {
            _manager.Notify(id, notification);
        }
    }
}
