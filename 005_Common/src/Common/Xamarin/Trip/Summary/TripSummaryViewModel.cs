/*
 * The server's summary of one trip: what device recorded it, when, and how many readings and
 * alarm events it holds, mapped from TripSummaryVm.
 */
using System;
using DeviceCloud.Domain;

namespace Common.Xamarin.Trip.Summary
{
    public static class TripSummaryMappingExtensions
    {
        public static TripSummaryViewModel ToViewModel(this TripSummaryVm netModel)
        {
            // A null server model maps to null rather than throwing.
            if (netModel == null)
            {
                return null;
            }

            // The server's StartTime and EndTime become StartDate and EndDate; every other field
            // keeps its name.
            return new TripSummaryViewModel
            {
                Id = netModel.Id,
                Name = netModel.Name,
                SerialNumber = netModel.SerialNumber,
                StartDate = netModel.StartTime,
                EndDate = netModel.EndTime,
                DataPointCount = netModel.DataPointCount,
                AlarmEventCount = netModel.AlarmEventCount
            };
        }
    }

    public class TripSummaryViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int DataPointCount { get; set; }
        public int AlarmEventCount { get; set; }

        /// <summary>
        /// Computed on each read from the two dates and negative when EndDate is earlier; a trip
        /// from 08:00 to 14:30 on one day gives 6 hours 30 minutes.
        /// </summary>
        public TimeSpan Duration => EndDate - StartDate;
    }
}
