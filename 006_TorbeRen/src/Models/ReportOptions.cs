namespace TorbeRen.Models
{
    /// <summary>
    /// What the user asked the trip report to hold: its texts and the section switches.
    /// </summary>
    public class ReportOptions
    {
        public string TripName { get; set; }
        public string UserName { get; set; }
        public string Notes { get; set; }
        public bool DoubleSpaceReport { get; set; }
        public bool IncludeAlarms { get; set; } = true;
        public bool IncludeAlarmDetails { get; set; }
        public bool IncludeExceptions { get; set; }
        public bool SortChannels { get; set; } = true;
        public bool IncludeSignatureLine { get; set; } = true;
        public bool IncludeDeviceSettings { get; set; } = true;
    }
}
