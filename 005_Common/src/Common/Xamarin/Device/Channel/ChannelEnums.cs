/*
 * Display state of a channel: whether it is picked in a channel list, and how far its reading
 * cache has been loaded.
 */
namespace Common.Xamarin.Device.Channel
{
    public enum ChannelSelection
    {
        NotSelected,
        Selected
    }

    public enum ChannelCacheState
    {
        NotLoaded,
        Loading,
        Loaded,
        Failed
    }
}
