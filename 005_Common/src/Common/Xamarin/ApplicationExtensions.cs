/*
 * Extension methods on the Xamarin.Forms Application that take an Android and an iOS identifier,
 * called as application.StartAppCenter(androidId, iosId), and GetCurrentPageNavigation, which finds
 * the navigation of the page on screen.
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

        /// <summary>
        /// The navigation of the page the user sees: the top modal page if one is shown, else the
        /// page found by following flyout details, tab pages and navigation stacks down from
        /// MainPage.
        /// </summary>
        public static INavigation GetCurrentPageNavigation(this Application application)
        {
            var page = application.MainPage;
            if (page.Navigation.ModalStack.Count > 0)
            {
                page = page.Navigation.ModalStack[page.Navigation.ModalStack.Count - 1];
            }

            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyoutPage:
                        page = flyoutPage.Detail;
                        continue;
                    case TabbedPage tabbedPage when tabbedPage.CurrentPage != null:
                        page = tabbedPage.CurrentPage;
                        continue;
                    case NavigationPage navigationPage:
                        return navigationPage.Navigation;
                    default:
                        return page.Navigation;
                }
            }
        }
        
    }
}
