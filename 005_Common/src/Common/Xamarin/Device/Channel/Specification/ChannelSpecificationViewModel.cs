/*
 * Holds one channel specification's name, data type and Max/Min range, plus an Edit flag whose
 * inverse is read through ReadOnly.
 */
using Common.Xamarin.Utils;

namespace Common.Xamarin.Device.Channel.Specification
{
    public class ChannelSpecificationViewModel : BaseViewModel
    {
        public string ChannelName { get; set; }
        public string DataType { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public bool Edit { get; set; }

        public bool ReadOnly
        {
            get => !Edit;
            set => Edit = !value;
        }
    }
}
