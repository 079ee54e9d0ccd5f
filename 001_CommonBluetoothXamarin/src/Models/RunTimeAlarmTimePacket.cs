/*
 * Bindable group of a run time, CH1 and CH2 alarm times, counts of data points and alarm events,
 * and an alarm wrap flag.
 */
using Common.Xamarin.Models;

namespace Common.Bluetooth.Xamarin.Models
{
    public class RunTimeAlarmTimePacket : BindableModel
    {
        public TimeFormat RunTime { get; set; }
        public TimeFormat CH1AlarmTime { get; set; }
        public TimeFormat CH2AlarmTime { get; set; }
        public int DataPointsCount { get; set; }
        public bool IsAlarmWrapped { get; set; }
        public int AlarmEventsCount { get; set; }
    }
}
