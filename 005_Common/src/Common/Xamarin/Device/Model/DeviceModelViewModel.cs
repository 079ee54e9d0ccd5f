/*
 * Holds a device model's identity, type, battery range, Ethernet flag and channel specifications
 * as auto-properties, so none of them go through SetProperty when changed.
 */
using Common.Xamarin.Device.Channel.Specification;
using Common.Xamarin.Utils;

namespace Common.Xamarin.Device.Model
{
    public class DeviceModelViewModel : BaseViewModel
    {
        public long Id { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public int? DeviceType { get; set; }
        public double MaxBattery { get; set; }
        public double MinBattery { get; set; }
        public bool IsEthernetDevice { get; set; }
        public ChannelSpecificationViewModel[] ChannelSpecifications { get; set; }
    }
}
