/*
 * Reacts to a Firebase token refresh by passing the new token to the current push service's hub
 * service, and does nothing when no push service exists yet.
 */
using System;
using Android.App;
using Android.Util;
using Firebase.Iid;

namespace Common.Push.Droid
{
    [Service]
    [IntentFilter(new[] {"com.google.firebase.INSTANCE_ID_EVENT"})]
    [Obsolete("Might not be necessary in the future.", false)]
    public class AppFirebaseInstanceIdService : FirebaseInstanceIdService
    {
        private const string Tag = "AppFirebaseInstanceIdService";

        [Obsolete("Might not be necessary in the future.", false)]
        public override async void OnTokenRefresh()
        {
            // check if PushService is running, else lets not register anything
            if (PushService.Current == null)
            {
                // Until a PushService is current, a refreshed token is dropped here and not sent
                // to the hub.
                return;
            }

            var token = FirebaseInstanceId.Instance.Token;
            // The debug log line runs only after UpdateToken has completed.
            await PushService.Current.NotificationHubService.UpdateToken(token);
            Log.Debug(Tag, "Refreshed Firebase token: " + token);
        }
    }
}
