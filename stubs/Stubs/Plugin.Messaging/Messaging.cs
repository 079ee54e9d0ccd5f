/*
 * Stand-in for Plugin.Messaging: the phone dialer that the sign-in code calls. No phone is here,
 * so a call is recorded (Calls) instead of being placed.
 */
using System.Collections.Generic;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
    }

    public class PhoneCallTask : IPhoneCallTask
    {
        /// <summary>
        /// Numbers dialled, oldest first.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public bool CanMakePhoneCall { get; set; } = true;

        public void MakePhoneCall(string number, string name = null)
        {
            lock (Calls)
            {
                Calls.Add(number);
            }
        }
    }

    public class Messaging : IMessaging
    {
        public IPhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; set; } = new Messaging();
    }
}
