/*
 * A setting with lower and upper limits in a unit, such as a channel's alarm limits.
 */
namespace Common.Xamarin.MinMaxSettings
{
    public interface IMinMaxSettings
    {
        string DataType { get; set; }
        string UnitLabel { get; set; }
        double Min { get; set; }
        double Max { get; set; }
    }
}
