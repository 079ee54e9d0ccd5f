/*
 * Holds a predecessor device's name and serial number as a selectable list entry built on
 * SelectableItem.
 */
using Common.Xamarin.Utils;

namespace Common.Xamarin.Device.Predecessor
{
    public class PredecessorViewModel : SelectableItem
    {
        public string name { get; set; }
        public string serialNumber { get; set; }

    }
}
