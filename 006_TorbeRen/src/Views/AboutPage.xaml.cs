/*
 * Shows the about screen with a view model attached through WireViewModel before the XAML loads.
 * On tablets it holds portrait orientation while the page is visible.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorbeRen.ViewModels;
using BridaRa.Helper;
using Common.Xamarin.Utils;

namespace TorbeRen.Views
{
    [DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Null when the binding context is not an AboutPageViewModel, such as another
        /// BaseViewModel passed to the second constructor.
        /// </summary>
        private AboutPageViewModel ViewModel => BindingContext as AboutPageViewModel;
        public AboutPage()
        {
            this.WireViewModel(new AboutPageViewModel());
            InitializeComponent();
        }

        public AboutPage(BaseViewModel vm)
        {
            this.WireViewModel(vm);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                DependencyService.Get<Orientation.IOrientationService>().Portrait();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Uses the same tablet check as OnAppearing, so free rotation is restored only where
            // portrait was set.
            if (Device.Idiom == TargetIdiom.Tablet) {
                DependencyService.Get<Orientation.IOrientationService>().FreeRotation();
   
            }
        }
    }
}
