/*
 * Binds a page to its view model and forwards the page's appearing and disappearing events to the
 * view model's navigation callbacks.
 */
using Common.Xamarin.Utils;
using Xamarin.Forms;

namespace BridaRa.Helper
{
    public static class PageExtensions
    {
        public static void WireViewModel(this Page page, BaseViewModel viewModel)
        {
            // wire up viewmodel's navigation events
            page.BindingContext = viewModel;
            page.Appearing += (sender, args) => viewModel.OnNavigatedTo();
            page.Disappearing += (sender, args) => viewModel.OnNavigatedFrom();
        }
    }
}
