// Stands in for the Xamarin.Azure.NotificationHubs.Android binding's WindowsAzure.Messaging types that
// Common.Push.Droid calls. The hub keeps this device's registration (token, tags) in memory, by hub name.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        internal Registration(string notificationHubPath, string pnsHandle, string[] tags)
        {
            NotificationHubPath = notificationHubPath;
            RegistrationId = Guid.NewGuid().ToString("N");
            PNSHandle = pnsHandle;
            Tags = tags;
        }

        public string NotificationHubPath { get; }
        public string RegistrationId { get; }
        public string PNSHandle { get; }
        public string[] Tags { get; }
    }

    public class NotificationHub
    {
        // The hubs' side: this device's registration on each hub. One process is one device.
        private static readonly Dictionary<string, Registration> DeviceRegistrations =
            new Dictionary<string, Registration>();

        private readonly string _notificationHubPath;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            _notificationHubPath = notificationHubPath;
        }

        /// <summary>The registrations the hubs hold, in hub name order.</summary>
        public static IReadOnlyList<Registration> Registrations
        {
            get
            {
                lock (DeviceRegistrations)
                {
                    return DeviceRegistrations.Values.OrderBy(r => r.NotificationHubPath).ToList();
                }
            }
        }

        /// <summary>Creates this device's registration, or replaces the one it has.</summary>
        public Registration Register(string pnsHandle, params string[] tags)
        {
            var registration = new Registration(_notificationHubPath, pnsHandle, tags);
            lock (DeviceRegistrations)
            {
                DeviceRegistrations[_notificationHubPath] = registration;
            }

            return registration;
        }

        public void Unregister()
        {
            lock (DeviceRegistrations)
            {
                DeviceRegistrations.Remove(_notificationHubPath);
            }
        }
    }
}
