/*
 * Converts single temperatures between Celsius and Fahrenheit, returning rounded floats. It also
 * rescales a setting's Min and Max in place and copies the channel's unit label onto the setting.
 * The setting methods change the DeviceSettingViewModel they receive and do nothing when the
 * channel is null.
 */
using Common.Xamarin.Device.Channel;
using Common.Xamarin.Device.Setting;
using System;
using Common.Xamarin.Util.Logging;

namespace Common.Bluetooth.Xamarin.Utils
{
    public static class UnitConverters
    {
        public static float BLEConvertToCelsius(float input)
        {
            // The value is rounded to one decimal, with midpoints rounded away from zero. For
            // example, 98.6 gives 37.0.
            return (float)Math.Round(5 * (input - 32) / 9, 1, MidpointRounding.AwayFromZero);
        }
        public static float BLEConvertToFahrenheit(float input)
        {
            // The product is computed in double before rounding to one decimal. For example, 37
            // gives 98.6.
            return (float)Math.Round((1.8 * input) + 32, 1, MidpointRounding.AwayFromZero);
        }
        public static float BLEConvertToFahrenheitWithResolution(float input)
        {
            return (float)Math.Round((1.8 * input) + 32, 1, MidpointRounding.AwayFromZero);
        }

        public static void ConvertToFahrenheit(DeviceSettingViewModel sett, ChannelStateViewModel SelectedChannel)
        {
            // Converts only when the channel label is exactly "°F"; otherwise Min, Max and
            // UnitLabel are left unchanged. The formula treats the bounds as Celsius, so -20
            // becomes -4 and 70 becomes 158, rounded to two decimals.
            if (SelectedChannel != null && SelectedChannel.UnitLabel == "°F")
            {
                sett.Min = (float)Math.Round((float)(1.8 * sett.Min + 32), 2, MidpointRounding.AwayFromZero);
                sett.Max = (float)Math.Round((float)(1.8 * sett.Max + 32), 2, MidpointRounding.AwayFromZero);
                sett.UnitLabel = SelectedChannel.UnitLabel;
            }
        }

        public static void ConvertToinHg(DeviceSettingViewModel sett, ChannelStateViewModel SelectedChannel)
        {
            if (SelectedChannel != null)
            {
                double minPressure = sett.Min;
                double maxPressure = sett.Max;
                // Both bounds are scaled by a fixed factor and rounded to two decimals; the
                // channel label is not checked here. For example, 1000 becomes 29.53.
                sett.Min = (float)Math.Round(minPressure * 0.0295300586, 2, MidpointRounding.AwayFromZero);
                sett.Max = (float)Math.Round(maxPressure * 0.0295300586, 2, MidpointRounding.AwayFromZero);
                sett.UnitLabel = SelectedChannel.UnitLabel;
            }
        }

        public static void ConvertTommHg(DeviceSettingViewModel sett, ChannelStateViewModel SelectedChannel)
        {
            if (SelectedChannel != null)
            {
                double minPressure = sett.Min;
                double maxPressure = sett.Max;
                // Uses a different factor and rounds to one decimal. For example, 1000 becomes
                // 750.1.
                sett.Min = (float)Math.Round(minPressure * 0.7500637554, 1, MidpointRounding.AwayFromZero);
                sett.Max = (float)Math.Round(maxPressure * 0.7500637554, 1, MidpointRounding.AwayFromZero);
                sett.UnitLabel = SelectedChannel.UnitLabel;
            }
        }
    }
}
