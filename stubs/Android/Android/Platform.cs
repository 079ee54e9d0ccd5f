// Stands in for Xamarin.Android's Android.OS (the SDK level, settable here), Android.Net (Uri),
// Android.Media (default ringtone addresses) and Android.Util (log) types that Common.Push.Droid calls.
using System;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// In this stub SdkInt is settable and defaults to P, while on Android it is read-only
            /// and reports the device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _uriString;

        private Uri(string uriString)
        {
            _uriString = uriString;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _uriString;
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Ringtone:
                    return Android.Net.Uri.Parse("content://settings/system/ringtone");
                case RingtoneType.Notification:
                    return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                case RingtoneType.Alarm:
                    return Android.Net.Uri.Parse("content://settings/system/alarm_alert");
                default:
                    return null;
            }
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Error(string tag, string msg)
        {
            return Write("E", tag, msg);
        }

        private static int Write(string priority, string tag, string msg)
        {
            var line = $"{priority}/{tag}: {msg}";
            // Lines go to standard error in this stub rather than to logcat.
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
