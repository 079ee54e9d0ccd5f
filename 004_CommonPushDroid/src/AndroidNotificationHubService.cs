/*
 * Wraps an Azure Notification Hubs client for Android. The constructor builds the hub from a name
 * and a listen connection string, and records the current Firebase token as the register handle.
 * The two overrides forward registration and unregistration to that hub.
 */
using System;
using Android.App;
using Firebase.Iid;
using WindowsAzure.Messaging;

namespace Common.Push.Droid
{
    /// <summary>
    /// HUB service that run on Android devices
    /// </summary>
    public class AndroidNotificationHubService : NotificationHubService
    {
        /// <summary>
        /// Static, so each new instance replaces the hub that every instance uses.
        /// </summary>
        private static NotificationHub _hub;

        /// <param name="notificationHubName">The hub's name</param>
        /// <param name="listenConnectionString">Connection string that has listen permissions</param>
        [Obsolete("Might not be necessary in the future.", false)]
        public AndroidNotificationHubService(string notificationHubName, string listenConnectionString)
        {
            _hub = new NotificationHub(notificationHubName, listenConnectionString, Application.Context);
            RegisterHandle = FirebaseInstanceId.Instance.Token;
        }

        protected override void Register(object registerHandle, string[] tags)
        {
            // The handle is cast to string, so a non-string handle throws InvalidCastException.
            _hub.Register((string)registerHandle, tags);
        }

        protected override void Unregister()
        {
            _hub.Unregister();
        }
    }
}
