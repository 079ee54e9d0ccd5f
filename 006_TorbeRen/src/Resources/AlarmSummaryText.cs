/*
 * Fixed English words that AlarmChannelEvents joins into its alarm summary; the unit words are
 * singular, and AddPart adds an "s" when the count is not one, so 2 with "minute" reads "2
 * minutes".
 */
namespace TorbeRen.Resources
{
    /// <summary>
    /// Words of the report's alarm summary sections.
    /// </summary>
    public static class AlarmSummaryText
    {
        public const string AlarmPeriods = "Alarm Periods";
        public const string ExceededMaximum = "Above Maximum";
        public const string ExceededMinimum = "Below Minimum";
        public const string FromEvent = "alarm event";
        public const string OutsideOfEvent = "reading outside limits";
        public const string Ongoing = "to trip end";
        public const string Day = "day";
        public const string Hour = "hour";
        public const string Minute = "minute";
        public const string Second = "second";
    }
}
