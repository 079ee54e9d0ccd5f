/*
 * Tests for the unit conversions: single temperature and pressure values, whole device settings
 * converted against a channel's label, settings switched in place, a device flipping only its
 * temperature settings, shallow clones and stored unit preferences. Each test builds plain view
 * models and checks Min, Max and UnitLabel as one tuple. Expected values carry the rounding the
 * converters apply, so pressure results show two decimals for inHg and one for mmHg.
 */
using System.Collections.ObjectModel;
using Common.Xamarin.Device;
using Common.Xamarin.Device.Channel;
using Common.Xamarin.Device.Setting;
using Common.Xamarin.Device.Summary;
using Common.Xamarin.User.Preferences;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;
using Xunit;

namespace Common.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Builds a setting from only the fields the converters read: data type, unit label and
        /// range.
        /// </summary>
        private static DeviceSettingViewModel Setting(string dataType, string label, double min, double max) =>
            new DeviceSettingViewModel { DataType = dataType, UnitLabel = label, Min = min, Max = max };

        [Fact]
        public void SingleValuesAreConvertedAndRounded()
        {
            // 98.6 °F minus 32, times 5/9, gives 37 °C; the next line runs the same relation back.
            Assert.Equal(37.0f, UnitOfMeasureConverters.ConvertToCelsius(98.6f));
            Assert.Equal(98.6f, UnitOfMeasureConverters.ConvertToFahrenheit(37f));
            // 1013.25 hPa is standard sea-level pressure, which is 29.92 inHg and 760 mmHg after
            // rounding.
            Assert.Equal(29.92f, UnitOfMeasureConverters.ConvertToinHg(1013.25f));
            Assert.Equal(760.0f, UnitOfMeasureConverters.ConvertTommHg(1013.25f));
        }

        [Fact]
        public void SettingTurnsFahrenheitOnlyForAFahrenheitChannel()
        {
            var setting = Setting("Temperature", "°C", 20, 30);

            // A channel still labelled °C leaves the setting alone, so Min stays at 20.
            UnitOfMeasureConverters.ConvertToFahrenheit(setting, new ChannelStateViewModel { UnitLabel = "°C" });
            Assert.Equal(20, setting.Min);

            UnitOfMeasureConverters.ConvertToFahrenheit(setting, new ChannelStateViewModel { UnitLabel = "°F" });
            // With a °F channel, 20 and 30 °C become 68 and 86 °F and the label follows the
            // channel.
            Assert.Equal((68.0, 86.0, "°F"), (setting.Min, setting.Max, setting.UnitLabel));
        }

        [Fact]
        public void SettingPressureFromHectopascalsTakesChannelLabel()
        {
            var inHg = Setting("Pressure", "hPa", 1000, 1013.25);
            var mmHg = Setting("Pressure", "hPa", 1000, 1013.25);

            UnitOfMeasureConverters.ConvertToinHg(inHg, new ChannelStateViewModel { UnitLabel = "inHg" });
            UnitOfMeasureConverters.ConvertTommHg(mmHg, new ChannelStateViewModel { UnitLabel = "mmHg" });
            // This call has no assertion, so the test passes only if a null channel does not
            // throw.
            UnitOfMeasureConverters.ConvertTommHg(Setting("Pressure", "hPa", 1, 1), null);

            // 1000 hPa rounds to 29.53 inHg and 750.1 mmHg, and each label comes from its channel.
            Assert.Equal((29.53, 29.92, "inHg"), (inHg.Min, inHg.Max, inHg.UnitLabel));
            Assert.Equal((750.1, 760.0, "mmHg"), (mmHg.Min, mmHg.Max, mmHg.UnitLabel));
        }

        [Fact]
        public void TemperatureSettingFlipsBetweenCelsiusAndFahrenheit()
        {
            var setting = Setting("Temperature", "°C", -40, 37);

            // -40 reads the same on both scales, so only Max shows the change: 37 °C becomes 98.6
            // °F.
            setting.FlipTemperatureUOM();
            Assert.Equal((-40.0, 98.6, "°F"), (setting.Min, setting.Max, setting.UnitLabel));

            setting.FlipTemperatureUOM();
            Assert.Equal((-40.0, 37.0, "°C"), (setting.Min, setting.Max, setting.UnitLabel));
        }

        [Fact]
        public void PressureSettingConvertsBetweenInchesAndMillimetersOfMercury()
        {
            var setting = Setting("Pressure", "inHg", 29.92, 30);

            // 30 inHg times 25.4 is 762 mmHg, and 29.92 inHg rounds to 760.
            setting.ConvertUnits("mmHg");
            Assert.Equal((760.0, 762.0, "mmHg"), (setting.Min, setting.Max, setting.UnitLabel));

            setting.ConvertUnits("inHg");
            Assert.Equal((29.92, 30.0, "inHg"), (setting.Min, setting.Max, setting.UnitLabel));
        }

        [Fact]
        public void OtherDataTypeChangesOnlyTheLabel()
        {
            var setting = Setting("Humidity", "%", 10, 90);

            // Humidity has no conversion rule, so the range stays 10 to 90 even though the label
            // becomes °F.
            setting.ConvertUnits("°F");

            Assert.Equal((10.0, 90.0, "°F"), (setting.Min, setting.Max, setting.UnitLabel));
        }

        [Fact]
        public void DeviceFlipsOnlyItsTemperatureSettings()
        {
            var device = new DeviceViewModel();
            device.DeviceSettings.Add(Setting("Temperature", "°C", 0, 100));
            device.DeviceSettings.Add(Setting("Humidity", "%", 0, 100));

            // The temperature setting runs 0 to 100 °C and becomes 32 to 212 °F; the humidity
            // setting keeps "%".
            device.FlipSettingTemperatureUOM();

            Assert.Equal((32.0, 212.0, "°F"), (device.DeviceSettings[0].Min, device.DeviceSettings[0].Max, device.DeviceSettings[0].UnitLabel));
            Assert.Equal("%", device.DeviceSettings[1].UnitLabel);
        }

        [Fact]
        public void ShallowCloneKeepsTheChannelNameAndBattery()
        {
            var device = new DeviceViewModel { DeviceSummary = new DeviceSummaryViewModel { Battery = 80, Channels = new ObservableCollection<ChannelStateViewModel>() } };
            device.DeviceSettings.Add(new DeviceSettingViewModel { ChannelName = "probe" });

            // The copy must still expose the summary's battery level and each setting's channel
            // name.
            var copy = device.ShallowClone();

            Assert.Equal((80.0, "probe"), (copy.DeviceSummary.Battery, copy.DeviceSettings[0].ChannelName));
        }

        [Fact]
        public void PreferenceUnitUpdateReadsBack()
        {
            var temperature = new UserPreferenceViewModel();
            var pressure = new UserPreferenceViewModel();

            temperature.UpdateUom(UnitOfMeasure.Fahrenheit);
            pressure.UpdateUom(PressureUnitOfMeasure.InchesMercury);

            // The test expects UomId 7 for Fahrenheit and 12 for inches of mercury, and each enum
            // reads back through its own getter.
            Assert.Equal((7, "F", UnitOfMeasure.Fahrenheit), (temperature.UomId, temperature.UnitLabel, temperature.GetUomEnum()));
            Assert.Equal((12, "inHg", PressureUnitOfMeasure.InchesMercury), (pressure.UomId, pressure.UnitLabel, pressure.GetPressureUomEnum()));
            // A preference that was never updated reads back as Celsius.
            Assert.Equal(UnitOfMeasure.Celsius, new UserPreferenceViewModel().GetUomEnum());
        }
    }
}
