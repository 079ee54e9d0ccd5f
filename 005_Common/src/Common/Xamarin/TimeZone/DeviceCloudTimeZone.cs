/*
 * The time zones a cloud device can be set to. A device stores the index of its zone in this list,
 * so the order is fixed: new zones may only be added at the end.
 */
using System.Collections.Generic;

namespace Common.Xamarin.TimeZone
{
    public static class DeviceCloudTimeZone
    {
        public static IReadOnlyList<string> TimeZones { get; } = new List<string>
        {
            "(UTC-05:00) Eastern Time (US & Canada)",
            "(UTC-06:00) Central Time (US & Canada)",
            "(UTC-07:00) Mountain Time (US & Canada)",
            "(UTC-07:00) Arizona",
            "(UTC-08:00) Pacific Time (US & Canada)",
            "(UTC-09:00) Alaska",
            "(UTC-10:00) Hawaii",
            "(UTC-04:00) Atlantic Time (Canada)",
            "(UTC-03:30) Newfoundland",
            "(UTC-03:00) Brasilia",
            "(UTC-01:00) Azores",
            "(UTC) Coordinated Universal Time",
            "(UTC+00:00) London, Dublin, Lisbon",
            "(UTC+01:00) Berlin, Paris, Rome, Madrid",
            "(UTC+02:00) Athens, Helsinki, Cairo",
            "(UTC+03:00) Moscow, Istanbul, Riyadh",
            "(UTC+04:00) Dubai",
            "(UTC+05:00) Karachi",
            "(UTC+05:30) Mumbai, New Delhi",
            "(UTC+06:00) Dhaka",
            "(UTC+07:00) Bangkok, Jakarta",
            "(UTC+08:00) Beijing, Singapore, Perth",
            "(UTC+09:00) Tokyo, Seoul",
            "(UTC+09:30) Adelaide",
            "(UTC+10:00) Sydney, Melbourne",
            "(UTC+12:00) Auckland"
        };
    }
}
