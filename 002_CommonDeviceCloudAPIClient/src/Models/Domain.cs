/*
 * Enums carried by the cloud models. Members take their numbers from declaration order starting at
 * zero, so inserting or reordering members changes every later value. Because the last four names
 * share values with AL_ members, converting such a value to text can yield either name.
 */
namespace DeviceCloud.Domain
{
    public enum UnitOfMeasure { Fahrenheit, Celsius }

    public enum PressureUnitOfMeasure { Millibars, InchesMercury, MillimetersMercury }

    public enum ServiceLevel { None, Basic, ReadyAccess }

    public enum UiType { Normal, Warning, Critical }

    public enum AlarmState
    {
        NoAlarm, NORMAL, AL_MIN, AL_MAX, AL_MIN_NORM, AL_MAX_NORM, NOT_HEARD_IN_WINDOW,
        MinAlarmIn, MinAlarmOut, MaxAlarmIn, MaxAlarmOut, AlarmAcknowledged, AlarmAlternate, AlarmOut,
        LowBattery, LostConnectivity, ConnectivityRestored, DeviceChecked, SettingsChange, LoggingStarted,
        PowerInterrupted, AuxInputOpen, AuxInputClosed, DispenseOn, DispenseOff, PumpError, PumpHeadOpen,
        PumpOffline, ImmediateStart, PushStart, Stop, Date,
        ChanNormalStart, ChanLowStart, ChanHighStart, ChanLowHigh, ChanHighLow,
        // A logger's alarm and cleared events are the alarm processor's AL_* states.
        ChanLowLow = AL_MIN, ChanHighHigh = AL_MAX, ChanLowCleared = AL_MIN_NORM, ChanChanHighCleared = AL_MAX_NORM
    }
}
