/*
 * Bindable day, hour and minute values, used for RunTimeAlarmTimePacket's time fields.
 */
using Common.Xamarin.Models;

namespace Common.Bluetooth.Xamarin.Models
{
    public class TimeFormat : BindableModel
    {
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
    }
}
