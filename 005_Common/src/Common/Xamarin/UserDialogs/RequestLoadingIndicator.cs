/*
 * How HandleRequestsAsync shows that a request is running: a full-screen loading dialog, or none.
 */
namespace Common.Xamarin.UserDialogs
{
    public enum RequestLoadingIndicator
    {
        None,
        FullScreen
    }
}
