/*
 * One GATT characteristic of a connected peripheral. For a datalogger's configuration
 * characteristic it also holds the settings the controller decodes into it and encodes from it:
 * the mode values, the radio-button selections the page toggles, delayed start, logging interval
 * and the channel alarm limits.
 */
using System;
using Common.Bluetooth.Xamarin.Enums;
using Common.Bluetooth.Xamarin.Models;
using Common.Xamarin.Models;
using DeviceCloud.Domain;

namespace Common.Bluetooth.Xamarin.ViewModels
{
    /// <summary>
    /// Holds a characteristic's identity plus the datalogger settings as bindable properties. Each
    /// setter only stores its own field through SetProperty, so no property here derives from
    /// another or updates another.
    /// </summary>
    public class BleGattCharacteristicViewModel : BindableModel
    {
        /// <summary>
        /// Both ids are fixed here for the object's life, since neither property has a setter.
        /// </summary>
        public BleGattCharacteristicViewModel(Guid serviceId, Guid id)
        {
            ServiceId = serviceId;
            Id = id;
        }

        public Guid ServiceId { get; }
        public Guid Id { get; }

        /// <summary>
        /// These are the decoded device values. The Selected flags below are separate fields, so
        /// setting StartModeValue does not tick ImmediateSelected or any other flag, and code that
        /// changes one side must set the matching other side itself.
        /// </summary>
        public StartMode StartModeValue { get => _startModeValue; set => SetProperty(ref _startModeValue, value); }
        public StopMode StopModeValue { get => _stopModeValue; set => SetProperty(ref _stopModeValue, value); }
        public MemoryMode MemoryModeValue { get => _memoryModeValue; set => SetProperty(ref _memoryModeValue, value); }
        public UnitOfMeasure UnitPreferenceValue { get => _unitPreferenceValue; set => SetProperty(ref _unitPreferenceValue, value); }
        /// <summary>
        /// AlarmEnabled is independent of AlarmEnabledSelected and AlarmDisabledSelected, so the
        /// two flags can both be false or both be true unless the caller keeps them exclusive.
        /// </summary>
        public bool AlarmEnabled { get => _alarmEnabled; set => SetProperty(ref _alarmEnabled, value); }

        /// <summary>
        /// Radio-button state, one flag per choice. Exclusivity within each group (start, stop,
        /// memory, unit, alarm) is not enforced here, and all flags start false.
        /// </summary>
        public bool ImmediateSelected { get => _immediateSelected; set => SetProperty(ref _immediateSelected, value); }
        public bool PushButtonStartSelected { get => _pushButtonStartSelected; set => SetProperty(ref _pushButtonStartSelected, value); }
        public bool DelayedStartSelected { get => _delayedStartSelected; set => SetProperty(ref _delayedStartSelected, value); }
        public bool NeverStopSelected { get => _neverStopSelected; set => SetProperty(ref _neverStopSelected, value); }
        public bool PushButtonStopSelected { get => _pushButtonStopSelected; set => SetProperty(ref _pushButtonStopSelected, value); }
        public bool WrapWhenFullSelected { get => _wrapWhenFullSelected; set => SetProperty(ref _wrapWhenFullSelected, value); }
        public bool StopWhenFullSelected { get => _stopWhenFullSelected; set => SetProperty(ref _stopWhenFullSelected, value); }
        public bool FahrenheitSelected { get => _fahrenheitSelected; set => SetProperty(ref _fahrenheitSelected, value); }
        public bool CelsiusSelected { get => _celsiusSelected; set => SetProperty(ref _celsiusSelected, value); }
        public bool AlarmEnabledSelected { get => _alarmEnabledSelected; set => SetProperty(ref _alarmEnabledSelected, value); }
        public bool AlarmDisabledSelected { get => _alarmDisabledSelected; set => SetProperty(ref _alarmDisabledSelected, value); }

        /// <summary>
        /// Delay before logging starts, split into parts. No range is checked here, so a value such
        /// as 90 minutes is stored as given and is not carried into hours.
        /// </summary>
        public int DelayedDays { get => _delayedDays; set => SetProperty(ref _delayedDays, value); }
        public int DelayedHours { get => _delayedHours; set => SetProperty(ref _delayedHours, value); }
        public int DelayedMinutes { get => _delayedMinutes; set => SetProperty(ref _delayedMinutes, value); }
        /// <summary>
        /// Logging interval as two slider positions. The pair is stored unchecked, and combining
        /// the two into one interval is left to the code that reads them.
        /// </summary>
        public int HoursLoggingSliderValue { get => _hoursLoggingSliderValue; set => SetProperty(ref _hoursLoggingSliderValue, value); }
        public int MinutesLoggingSliderValue { get => _minutesLoggingSliderValue; set => SetProperty(ref _minutesLoggingSliderValue, value); }

        /// <summary>Alarm limits as entered; channel two is in the unit UnitPreferenceValue names.</summary>
        public AlarmReading CH1Low { get => _ch1Low; set => SetProperty(ref _ch1Low, value); }
        public AlarmReading CH1High { get => _ch1High; set => SetProperty(ref _ch1High, value); }
        public AlarmReading CH2Low { get => _ch2Low; set => SetProperty(ref _ch2Low, value); }
        public AlarmReading CH2High { get => _ch2High; set => SetProperty(ref _ch2High, value); }
        /// <summary>
        /// Unit label text for each channel, kept apart from UnitPreferenceValue. Changing one does
        /// not update the other, and both strings start null.
        /// </summary>
        public string CH1UnitOfMeasure { get => _ch1UnitOfMeasure; set => SetProperty(ref _ch1UnitOfMeasure, value); }
        public string CH2UnitOfMeasure { get => _ch2UnitOfMeasure; set => SetProperty(ref _ch2UnitOfMeasure, value); }

        /// <summary>
        /// Backing fields start at their default values: false for the flags, zero for the ints,
        /// and each mode enum's zero member.
        /// </summary>
        private StartMode _startModeValue;
        private StopMode _stopModeValue;
        private MemoryMode _memoryModeValue;
        private UnitOfMeasure _unitPreferenceValue;
        private bool _alarmEnabled;
        private bool _immediateSelected;
        private bool _pushButtonStartSelected;
        private bool _delayedStartSelected;
        private bool _neverStopSelected;
        private bool _pushButtonStopSelected;
        private bool _wrapWhenFullSelected;
        private bool _stopWhenFullSelected;
        private bool _fahrenheitSelected;
        private bool _celsiusSelected;
        private bool _alarmEnabledSelected;
        private bool _alarmDisabledSelected;
        private int _delayedDays;
        private int _delayedHours;
        private int _delayedMinutes;
        private int _hoursLoggingSliderValue;
        private int _minutesLoggingSliderValue;
        private AlarmReading _ch1Low;
        private AlarmReading _ch1High;
        private AlarmReading _ch2Low;
        private AlarmReading _ch2High;
        private string _ch1UnitOfMeasure;
        private string _ch2UnitOfMeasure;
    }
}
