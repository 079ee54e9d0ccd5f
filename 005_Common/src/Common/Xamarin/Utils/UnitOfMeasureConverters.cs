/*
 * Converts temperature between Celsius and Fahrenheit, converts pressure from hPa to inHg and
 * mmHg, and converts between inHg and mmHg. Each conversion works either on one value or by
 * rewriting a device setting's Min and Max in place and copying the selected channel's unit label
 * onto it. Rounding is half away from zero: to one decimal for single temperatures and mmHg, and
 * to two decimals for inHg and for the setting's Fahrenheit bounds. The setting overloads change
 * nothing when no channel is selected.
 */
using System;
using Common.Xamarin.Device.Channel;
using Common.Xamarin.Device.Setting;

namespace Common.Xamarin.Utils
{
    public static class UnitOfMeasureConverters
    {
        /// <summary>
        /// Converts a Fahrenheit value to a Celsius value
        /// </summary>
        /// <param name="input">The Fahrenheit value to convert</param>
        /// <returns>The Celsius value</returns>
        public static float ConvertToCelsius(float input)
        {
            // Example: 98.6 °F gives 5 * 66.6 / 9 = 37.0 °C.
            return (float)Math.Round(5 * (input - 32) / 9f, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts a Celsius value to a Fahrenheit value
        /// </summary>
        /// <param name="input">The Celsius value to convert</param>
        /// <returns>The Fahrenheit value</returns>
        public static float ConvertToFahrenheit(float input)
        {
            // Example: 37 °C gives 1.8 * 37 + 32 = 98.6 °F, and -40 °C stays -40.
            return (float)Math.Round(1.8 * input + 32, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts a Celsius value to a Fahrenheit value
        /// </summary>
        /// <param name="input">The Celsius value to convert</param>
        /// <returns>The Fahrenheit value</returns>
        public static float ConvertToFahrenheitWithResolution(float input)
        {
            // Uses the same formula and rounding as ConvertToFahrenheit(float).
            return (float)Math.Round(1.8 * input + 32, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts the celsius temperature stored in the setting to fahrenheit temperature
        /// </summary>
        /// <param name="sett">The setting container to update the values for</param>
        public static void ConvertToFahrenheit(DeviceSettingViewModel sett, ChannelStateViewModel SelectedChannel)
        {
            // Converts only when the channel's label is exactly "°F"; otherwise Min, Max and the
            // label stay as they were. Example: Min 20 becomes 68.
            if (SelectedChannel != null && SelectedChannel.UnitLabel == "°F")
            {
                sett.Min = (float)Math.Round((float)(1.8 * sett.Min + 32), 2, MidpointRounding.AwayFromZero);
                sett.Max = (float)Math.Round((float)(1.8 * sett.Max + 32), 2, MidpointRounding.AwayFromZero);
                sett.UnitLabel = SelectedChannel.UnitLabel;
            }
        }

        /// <summary>
        /// Converts the hPa pressure stored in the setting to inHg value
        /// </summary>
        /// <param name="sett">The setting container to update the values for</param>
        public static void ConvertToinHg(DeviceSettingViewModel sett, ChannelStateViewModel SelectedChannel)
        {
            // Unlike the Fahrenheit overload, the label is not checked here: any selected channel
            // triggers the conversion, and its label is copied onto the setting.
            if (SelectedChannel != null)
            {
                var minHg = sett.Min;
                var maxHg = sett.Max;

                // Example: 1013.25 hPa becomes 29.92 inHg after rounding to two places.
                sett.Min = (float)Math.Round(minHg * 0.0295300586, 2, MidpointRounding.AwayFromZero);
                sett.Max = (float)Math.Round(maxHg * 0.0295300586, 2, MidpointRounding.AwayFromZero);
                sett.UnitLabel = SelectedChannel.UnitLabel;
            }
        }

        /// <summary>
        /// Converts a hPa value to a inHg value
        /// </summary>
        /// <param name="reading">The reading to convert from hPa to inHg</param>
        public static float ConvertToinHg(float reading)
        {
            return (float)Math.Round(reading * 0.0295300586, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts the hPa pressure stored in the setting to mmHg value
        /// </summary>
        /// <param name="sett">The setting container to update the values for</param>
        public static void ConvertTommHg(DeviceSettingViewModel sett, ChannelStateViewModel SelectedChannel)
        {
            // Any selected channel triggers the conversion, as with ConvertToinHg; a repeated call
            // scales the already converted values again.
            if (SelectedChannel != null)
            {
                var minHg = sett.Min;
                var maxHg = sett.Max;

                // Example: 1013.25 hPa becomes 760.0 mmHg after rounding to one place.
                sett.Min = (float)Math.Round(minHg * 0.7500637554, 1, MidpointRounding.AwayFromZero);
                sett.Max = (float)Math.Round(maxHg * 0.7500637554, 1, MidpointRounding.AwayFromZero);
                sett.UnitLabel = SelectedChannel.UnitLabel;
            }
        }

        /// <summary>
        /// Converts a hPa value to a mmHg value
        /// </summary>
        /// <param name="reading">The reading to convert from hPa to mmHg</param>
        public static float ConvertTommHg(float reading)
        {
            return (float)Math.Round(reading * 0.7500637554, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts an inHg value to a mmHg value
        /// </summary>
        /// <param name="reading">The reading to convert from inHg to mmHg</param>
        public static float ConvertinHgTommHg(float reading)
        {
            // Example: 29.92 inHg becomes 760.0 mmHg after rounding to one place.
            return (float)Math.Round(reading * 25.4, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts a mmHg value to an inHg value
        /// </summary>
        /// <param name="reading">The reading to convert from mmHg to inHg</param>
        public static float ConvertmmHgToinHg(float reading)
        {
            return (float)Math.Round(reading / 25.4, 2, MidpointRounding.AwayFromZero);
        }
    }
}
