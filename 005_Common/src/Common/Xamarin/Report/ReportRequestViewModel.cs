/*
 * A request for the server to build a device data report over a date range and mail it, and its
 * mapping to the server's ReportRequestVm.
 */
using System;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;

namespace Common.Xamarin.Report
{
    public static class ReportRequestMappingExtensions
    {
        public static ReportRequestVm ToNetModel(this ReportRequestViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            return new ReportRequestVm
            {
                SerialNumber = viewModel.SerialNumber,
                Channel = viewModel.Channel,
                StartTime = viewModel.StartDate,
                EndTime = viewModel.EndDate,
                Email = viewModel.Email
            };
        }
    }

    public class ReportRequestViewModel : BaseViewModel
    {
        public string SerialNumber { get; set; }

        /// <summary>
        /// The channel to report on; null for every channel of the device.
        /// </summary>
        public string Channel { get; set; }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        private DateTime _endDate;
        public DateTime EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value);
        }

        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
    }
}
