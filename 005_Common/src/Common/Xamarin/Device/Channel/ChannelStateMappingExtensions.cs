/*
 * Maps a channel's latest state between ChannelStateVm and ChannelStateViewModel and returns null
 * for null input. The same six fields cross in both directions, with the server's Timestamp
 * becoming TimeStamp. Alias, colours, selection, the disconnection flag and the reading cache
 * exist only on the view model.
 */
using DeviceCloud.Domain;

namespace Common.Xamarin.Device.Channel
{
    public static class ChannelStateMappingExtensions
    {
        public static ChannelStateViewModel ToViewModel(this ChannelStateVm netModel)
        {
            if (netModel == null)
                return null;

            // Setting AlarmState here also calls RaisePropertyChanged for ChannelReadingColor, but
            // the colour itself keeps its default value.
            return new ChannelStateViewModel
            {
                Name = netModel.Name,
                Reading = netModel.Reading,
                TimeStamp = netModel.Timestamp,
                AlarmState = netModel.AlarmState,
                DataType = netModel.DataType,
                UnitLabel = netModel.UnitLabel
            };
        }

        public static ChannelStateVm ToNetModel(this ChannelStateViewModel viewModel)
        {
            if (viewModel == null)
                return null;

            return new ChannelStateVm
            {
                Name = viewModel.Name,
                Reading = viewModel.Reading,
                Timestamp = viewModel.TimeStamp,
                AlarmState = viewModel.AlarmState,
                DataType = viewModel.DataType,
                UnitLabel = viewModel.UnitLabel
            };
        }
    }
}
