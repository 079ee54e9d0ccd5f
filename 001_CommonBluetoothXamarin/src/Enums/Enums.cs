/*
 * Three enums list a logger's choices for when memory fills, how recording starts, and how it
 * stops.
 */
namespace Common.Bluetooth.Xamarin.Enums
{
    public enum MemoryMode
    {
        WrapWhenMemoryFull,
        StopWhenMemoryFull,
    }

    public enum StartMode
    {
        ImmediateStart,
        PushButtonStart,
        DelayedTimeStart,
        /// <summary>
        /// Undefined has no start behaviour of its own; as the fourth member, its implicit value is
        /// 3.
        /// </summary>
        Undefined
    }

    public enum StopMode
    {
        NeverStop,
        PushButtonStop,
    }
}
