// Stands in for Xamarin.Android's Android.App types that Common.Push.Droid calls: application, activity
// and service contexts, the alert dialog, notification channels, the notification manager (it keeps what
// it is given) and pending intents.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        /// <summary>Dialogs shown over this activity, in order.</summary>
        public List<AlertDialog> ShownDialogs { get; } = new List<AlertDialog>();
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class AlertDialog
    {
        private readonly Context _context;

        private AlertDialog(Context context, string title, string message)
        {
            _context = context;
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }

        /// <summary>
        /// A context that is not an Activity throws InvalidCastException in this stub; on Android,
        /// showing from a non-activity context fails with a BadTokenException instead.
        /// </summary>
        public void Show()
        {
            // A dialog needs an activity's window to show in.
            ((Activity)_context).ShownDialogs.Add(this);
        }

        public class Builder
        {
            private readonly Context _context;
            private string _title;
            private string _message;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(_context, _title, _message);
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>What a built notification holds.</summary>
    public class Notification
    {
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Visibility { get; internal set; }
        public string Category { get; internal set; }
        public string TickerText { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string BigText { get; internal set; }
        public int Defaults { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public class NotificationManager
    {
        private readonly Dictionary<string, NotificationChannel> _channels =
            new Dictionary<string, NotificationChannel>();
        private readonly SortedDictionary<int, Notification> _notifications =
            new SortedDictionary<int, Notification>();

        public IReadOnlyDictionary<string, NotificationChannel> Channels => _channels;

        /// <summary>The notifications showing, by id.</summary>
        public IReadOnlyDictionary<int, Notification> Notifications => _notifications;

        /// <summary>
        /// Android updates the name and description of an existing channel; this stub keeps the
        /// first channel unchanged.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                // An existing channel is kept as it is.
                if (!_channels.ContainsKey(channel.Id))
                {
                    _channels[channel.Id] = channel;
                }
            }
        }

        public void Notify(int id, Notification notification)
        {
            // From Android 8 a notification whose channel does not exist is dropped.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !_channels.ContainsKey(notification.ChannelId ?? ""))
            {
                Console.Error.WriteLine($"No channel found for notification {id} (channel {notification.ChannelId})");
                return;
            }

            lock (_notifications)
            {
                // The same id replaces the notification showing.
                _notifications[id] = notification;
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent
    {
        private PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Android returns the same PendingIntent for a matching intent and request code; this stub
        /// makes a new one on each call.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(requestCode, intent, flags);
        }
    }
}
