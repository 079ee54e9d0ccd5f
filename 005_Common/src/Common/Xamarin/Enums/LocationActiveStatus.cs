/*
 * Which locations a location query returns; sent to the server as its integer value.
 */
namespace Common.Xamarin.Enums
{
    public enum LocationActiveStatus
    {
        Active = 0,
        Inactive = 1,
        BothActiveAndInactive = 2
    }
}
