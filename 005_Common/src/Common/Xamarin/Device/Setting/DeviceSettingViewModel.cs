/*
 * Holds one channel setting of a device, with Min and Max values, a unit label, an alias and
 * status flags. It can convert Min and Max between °C and °F, or between mmHg and inHg.
 * ConvertUnits chooses the conversion from DataType and the current UnitLabel, rewrites Min and
 * Max through UnitOfMeasureConverters and then sets UnitLabel to the target. FlipTemperatureUOM
 * toggles between the two temperature labels by calling ConvertUnits. Min and Max keep full
 * precision in their fields but are rounded to two places on every read, so each conversion starts
 * from the rounded value.
 */
using System;
using Common.Xamarin.MinMaxSettings;
using Common.Xamarin.Utils;

namespace Common.Xamarin.Device.Setting
{
    public class DeviceSettingViewModel : BaseViewModel, IMinMaxSettings
    {
        /// <summary>
        /// DataType is compared with these exact, case-sensitive strings by isTemperature and
        /// ConvertUnits; any other value skips conversion.
        /// </summary>
        public const string TemperatureDataType = "Temperature";
        public const string PressureDataType = "Pressure";

        public long Id { get; set; }
        public string SerialNumber { get; set; }
        public long AccountId { get; set; }
        public int Channel { get; set; }
        public string ChannelName { get; set; }
        public bool SentToDevice { get; set; }
        public string DataType { get; set; }
        public bool? IsDeactivated { get; set; }

        private string _alias;
        public string Alias
        {
            get => _alias;
            set => SetProperty(ref _alias, value);
        }

        private string _unitLabel;

        public string UnitLabel
        {
            get => _unitLabel;
            set => SetProperty(ref _unitLabel, value);
        }


        private double _min;
        public double Min
        {
            // Only the getter rounds, using Math.Round's default round-half-to-even rule: a stored
            // 2.125 reads as 2.12, while 2.126 reads as 2.13.
            get => Math.Round(_min, 2);
            set=>SetProperty(ref _min, value);
        }

        private double _max;
        public double Max
        {
            get => Math.Round(_max, 2);
            set => SetProperty(ref _max, value);
        }
        public bool isTemperature => DataType == TemperatureDataType;

        /// <summary>
        /// Min and Max are copied through the rounding getters, so the copy stores the already
        /// rounded values.
        /// </summary>
        public DeviceSettingViewModel Clone()
        {
            return new DeviceSettingViewModel
            {
                Id = Id,
                SerialNumber = SerialNumber,
                AccountId = AccountId,
                Channel = Channel,
                ChannelName = ChannelName,
                SentToDevice = SentToDevice,
                DataType = DataType,
                IsDeactivated = IsDeactivated,
                Alias = Alias,
                UnitLabel = UnitLabel,
                Min = Min,
                Max = Max
            };
        }

        /// <summary>
        /// Only the labels °F and °C cause a switch; a null or any other UnitLabel leaves the
        /// setting untouched. For a DataType other than Temperature, ConvertUnits only replaces the
        /// label and leaves the numbers as they are.
        /// </summary>
        public void FlipTemperatureUOM()
        {
            switch (UnitLabel)
            {
                case "°F":
                    {
                        ConvertUnits("°C");
                        break;
                    }
                case "°C":
                    {
                        ConvertUnits("°F");
                        break;
                    }
            }
        }

        /// <summary>
        /// The current UnitLabel is the source unit and the argument is the target. Numbers change
        /// only for the pairs °F→°C and °C→°F under Temperature, and inHg→mmHg and mmHg→inHg under
        /// Pressure. Same-unit or unrecognised pairs keep Min and Max, but UnitLabel is still
        /// overwritten. Example: Temperature, UnitLabel °C, stored Min 20.004: the getter gives
        /// 20.00, which is cast to float, passed to ConvertToFahrenheit, widened back and stored,
        /// and UnitLabel becomes °F.
        /// </summary>
        public void ConvertUnits(string unitLabel)
        {
            switch (DataType)
            {
                case TemperatureDataType:
                    {
                        // A missing label is taken as Celsius and written to UnitLabel, so a null
                        // label with target °C simply becomes °C with no conversion.
                        if (UnitLabel == null)
                            UnitLabel = "°C";
                        switch (UnitLabel)
                        {
                            case "°F":
                                switch (unitLabel)
                                {
                                    case "°C":
                                        {
                                            // The values are narrowed to float for the converters
                                            // and widened back, so the result carries float
                                            // precision before the getter rounds it.
                                            Min = Convert.ToDouble(UnitOfMeasureConverters.ConvertToCelsius((float)Min));
                                            Max = Convert.ToDouble(UnitOfMeasureConverters.ConvertToCelsius((float)Max));
                                            break;
                                        }
                                }
                                break;
                            case "°C":
                                switch (unitLabel)
                                {
                                    case "°F":
                                        {
                                            Min = Convert.ToDouble(UnitOfMeasureConverters.ConvertToFahrenheit((float)Min));
                                            Max = Convert.ToDouble(UnitOfMeasureConverters.ConvertToFahrenheit((float)Max));
                                            break;
                                        }
                                }
                                break;
                        }
                    }
                    break;
                case PressureDataType:
                    {
                        // A missing pressure label is taken as mmHg, in the same way as the
                        // Celsius default above.
                        if (UnitLabel == null)
                            UnitLabel = "mmHg";
                        switch (UnitLabel)
                        {
                            case "inHg":
                                switch (unitLabel)
                                {
                                    case "mmHg":
                                        {
                                            Min = Convert.ToDouble(UnitOfMeasureConverters.ConvertinHgTommHg((float)Min));
                                            Max = Convert.ToDouble(UnitOfMeasureConverters.ConvertinHgTommHg((float)Max));
                                            break;
                                        }
                                }
                                break;
                            case "mmHg":
                                switch (unitLabel)
                                {
                                    case "inHg":
                                        {
                                            Min = Convert.ToDouble(UnitOfMeasureConverters.ConvertmmHgToinHg((float)Min));
                                            Max = Convert.ToDouble(UnitOfMeasureConverters.ConvertmmHgToinHg((float)Max));
                                            break;
                                        }
                                }
                                break;
                        }
                    }
                    break;
            }
            // This line runs for every DataType, including unknown ones, so the label can change
            // even when the numbers did not.
            UnitLabel = unitLabel;
        }
    }
}
