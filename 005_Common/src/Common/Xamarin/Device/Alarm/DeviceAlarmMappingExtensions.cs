/*
 * Maps device alarm events between DeviceAlarmVm and DeviceAlarmViewModel and returns null for
 * null input. The server's numeric EventType becomes the view model's AlarmState by a plain cast
 * and is cast back to int on the way out, so the number survives a round trip unchanged. The other
 * eleven fields are copied as they are.
 */
using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Alarm
{
    public static class DeviceAlarmMappingExtensions
    {
        public static DeviceAlarmViewModel ToViewModel(this DeviceAlarmVm netModel)
        {
            if (netModel == null)
            {
                return null;
            }

            // The cast does not check that EventType names a defined AlarmState. An unknown number
            // becomes an undefined enum value, which the AlarmStateExtensions switches send to
            // their default branches.
            return new DeviceAlarmViewModel
            {
                Id = netModel.Id,
                AccountId = netModel.AccountId,
                SerialNumber = netModel.SerialNumber,
                Channel = netModel.Channel,
                AlarmState = (AlarmState)netModel.EventType,
                Timestamp = netModel.Timestamp,
                AlarmData = netModel.AlarmData,
                Comments = netModel.Comments,
                CommentThread = netModel.CommentThread,
                DataType = netModel.DataType,
                UnitLabel = netModel.UnitLabel,
                UiType = netModel.UiType
            };
        }

        public static DeviceAlarmVm ToNetModel(this DeviceAlarmViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            // Casting AlarmState back to int restores the server's number, so values that came in
            // from unknown event types go back out exactly as they arrived.
            return new DeviceAlarmVm
            {
                Id = viewModel.Id,
                AccountId = viewModel.AccountId,
                SerialNumber = viewModel.SerialNumber,
                Channel = viewModel.Channel,
                EventType = (int)viewModel.AlarmState,
                Timestamp = viewModel.Timestamp,
                AlarmData = viewModel.AlarmData,
                Comments = viewModel.Comments,
                CommentThread = viewModel.CommentThread,
                DataType = viewModel.DataType,
                UnitLabel = viewModel.UnitLabel,
                UiType = viewModel.UiType
            };
        }
    }
}
