namespace TorbeRen.Enums
{
    /// <summary>Which limit an alarm period broke; Unknown while no period is open.</summary>
    public enum AlarmConditionType
    {
        Unknown,
        ExceededMaximumValue,
        ExceededMinimumValue
    }

    /// <summary>Where an alarm period was found: the logger's alarm events or the readings.</summary>
    public enum AlarmMeasurementSource
    {
        NotSpecified,
        FromEvent,
        OutsideOfEvent
    }
}
