using System;
using TorbeRen.Enums;

namespace TorbeRen.Models
{
    /// <summary>
    /// One alarm period of a channel: which limit was broken, where it was found, and when and at
    /// which value it started and ended.
    /// </summary>
    public class AlarmEventMeasurement
    {
        public AlarmMeasurementSource ConditionSource { get; set; } = AlarmMeasurementSource.NotSpecified;
        public AlarmConditionType ConditionType { get; set; } = AlarmConditionType.Unknown;
        public DateTime ConditionStarted { get; set; }
        public double ConditionStartedValue { get; set; }
        public DateTime ConditionEnded { get; set; }
        public double ConditionEndedValue { get; set; }

        /// <summary>Zero for a period that has not ended or ends before it starts.</summary>
        public TimeSpan Duration => ConditionEnded > ConditionStarted ? ConditionEnded - ConditionStarted : TimeSpan.Zero;
    }
}
