// Stands in for Xamarin.Android's Android.Content types that Common.Push.Droid calls: a context with the
// app's notification service and shared preferences, intents and their flags.
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        // One process is one app, so every context of it shares its services and preference files.
        private static readonly NotificationManager Notifications = new NotificationManager();
        /// <summary>
        /// Preferences are kept only in memory for the life of the process in this stub, while
        /// Android stores each preferences file on disk, so its values outlast a restart.
        /// </summary>
        private static readonly Dictionary<string, SharedPreferences> Preferences =
            new Dictionary<string, SharedPreferences>();

        public object GetSystemService(string name)
        {
            // Any name but the notification service gives null in this stub, whereas Android
            // returns the named system service.
            return name == NotificationService ? Notifications : null;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (Preferences)
            {
                if (!Preferences.TryGetValue(name, out var preferences))
                {
                    preferences = new SharedPreferences();
                    Preferences[name] = preferences;
                }

                return preferences;
            }
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    internal class SharedPreferences : ISharedPreferences
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int GetInt(string key, int defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? (int)value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _preferences;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences preferences)
            {
                _preferences = preferences;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                lock (_preferences._values)
                {
                    foreach (var change in _changes)
                    {
                        _preferences._values[change.Key] = change.Value;
                    }
                }

                // This stub always reports success, while Android's Commit gives false when
                // writing the values to storage fails.
                return true;
            }
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The activity the intent opens.</summary>
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public IDictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }
}
