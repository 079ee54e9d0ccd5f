/*
 * Extension methods on the Xamarin.Forms Application that take an Android and an iOS identifier,
 * called as application.StartAppCenter(androidId, iosId).
 */
using Xamarin.Forms;

namespace Common.Xamarin
{
    public static class ApplicationExtensions
    {
        public static void StartAppCenter(this Application application, string androidId, string iosId)
        {
        }

        private static void StartAppCenterIfNotDebug(Application application, string androidId, string iosId)
        {
        }
        
    }
}
