/*
 * Holds two sensor name strings, "sensor1" and "sensor2", as static fields.
 */
namespace Common.Bluetooth.Xamarin.Utils
{
    public static class Sensors
    {
        public static string Sensor1 = "sensor1";
        public static string Sensor2 = "sensor2";
    }
}
