/*
 * Flags shared between pages: a page that changes the users sets NeedToRefreshUsersList, and the
 * users list reloads the next time it appears and clears the flag.
 */
namespace BridaRa.Helper
{
    public static class RefreshHelpers
    {
        public static bool NeedToRefreshUsersList { get; set; }
    }
}
