// Stands in for the Xamarin.Firebase.Iid and Xamarin.Firebase.Messaging bindings' types that
// Common.Push.Droid calls: the instance id with its token, and the services the SDK calls back.
using System;
using System.Collections.Generic;
using Android.App;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>Null until a token has been issued.</summary>
        public string Token { get; private set; }

        /// <summary>Issues a new token, as the messaging backend does on first start or a refresh; the app's
        /// instance id service is then told through OnTokenRefresh.</summary>
        public string IssueToken()
        {
            Token = Guid.NewGuid().ToString("N");
            return Token;
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        [Obsolete("Token refreshes reach the messaging service in newer versions.")]
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
