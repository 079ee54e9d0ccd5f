/*
 * Keeps running statistics for one channel without storing readings; the properties may be read
 * between AccumulateReading calls and reflect the readings so far.
 */
using System;

namespace Common.Xamarin.Trip
{
    /// <summary>
    /// Minimum, maximum (each with the time it was first reached) and average of one channel's
    /// readings, built up one reading at a time.
    /// </summary>
    public class TripSummary
    {
        private double _total;
        private int _count;

        public TripSummary(string channelName, string dataType, string unitOfMeasure)
        {
            ChannelName = channelName;
            DataType = dataType;
            UnitOfMeasure = unitOfMeasure;
        }

        public string ChannelName { get; }
        public string DataType { get; }
        public string UnitOfMeasure { get; }
        public double MinimumReading { get; private set; }
        public DateTime MinimunReadingDate { get; private set; }
        public double MaximumReading { get; private set; }
        public DateTime MaximumReadingDate { get; private set; }
        /// <summary>
        /// Zero readings give 0, not a division by zero; readings 2, 4 and 9 give 15 / 3 = 5.
        /// </summary>
        public double AverageReading => _count == 0 ? 0 : _total / _count;

        public void AccumulateReading(double reading, DateTime timestamp)
        {
            // The first reading sets both extremes; strict comparisons keep the earlier timestamp
            // on ties, which is the first one only when readings arrive in time order.
            if (_count == 0 || reading < MinimumReading)
            {
                MinimumReading = reading;
                MinimunReadingDate = timestamp;
            }
            if (_count == 0 || reading > MaximumReading)
            {
                MaximumReading = reading;
                MaximumReadingDate = timestamp;
            }
            _total += reading;
            _count++;
        }
    }
}
