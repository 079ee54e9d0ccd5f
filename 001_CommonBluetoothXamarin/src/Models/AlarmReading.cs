/*
 * Bindable holder for one alarm reading's text and whether it is selected; the string constructor
 * sets only Value.
 */
using Common.Xamarin.Models;

namespace Common.Bluetooth.Xamarin.Models
{
    public class AlarmReading : BindableModel
    {
        public string Value { get; set; }
        public bool Selected { get; set; }

        public AlarmReading()
        {
        }

        public AlarmReading(string reading)
        {
            Value = reading;
        }
    }
}
