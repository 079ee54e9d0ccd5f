/*
 * Code-behind for a page that edits a BLE device's configuration through its view model. The
 * constructor attaches the view model, reads it back from BindingContext and hooks up two save
 * controls that both call SaveConfiguration unless an update is already running. The radio-group
 * handlers copy each button's checked state into flags on ConfigInfoCharacteristic. Leaving the
 * page runs DisconnectCommand.
 */
using Xamarin.Forms;
using TorbeRen.CustomControls;
using TorbeRen.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms.Xaml;
using BridaRa.Helper;

namespace TorbeRen.Views
{
    public partial class BleDeviceDetailPage : ContentPage
    {
        private BleDeviceDetailPageViewModel ViewModel;

        public BleDeviceDetailPage(BleDeviceDetailPageViewModel vm)
        {
            this.WireViewModel(vm);            // Connect this page to ViewModel       
            InitializeComponent();             // This is where the UI elements are set up
            NavigationPage.SetHasNavigationBar(this, true);

            // The field comes from BindingContext, not the vm argument, so the page uses whatever
            // WireViewModel set; if that is not this type, the field is null and every handler
            // below throws.
            ViewModel = BindingContext as BleDeviceDetailPageViewModel;

            SaveButton.Pressed += SaveButton_Pressed;
            ToolbarSave.IconTapped += ToolbarSave_IconTapped;
        }

        private void SaveButton_Pressed(object sender, System.EventArgs e)
        {
            // Skipping the save while UpdatingConfiguration is true stops a second write from
            // starting before the first one finishes.
            if (!ViewModel.UpdatingConfiguration)
            {
                ViewModel.SaveConfiguration();
            }
        }

        private void ToolbarSave_IconTapped(FontAwesomeIcon icon)
        {
            if (!ViewModel.UpdatingConfiguration)
            {
                ViewModel.SaveConfiguration();
            }
        }

        /// <summary>
        /// Each handler rewrites every flag in its group from the current IsChecked values.
        /// IsChecked is nullable, so .Value throws if a button has no state.
        /// </summary>
        private void StartMode_StateChanged(object sender, StateChangedEventArgs e)
        {
            ViewModel.ConfigInfoCharacteristic.ImmediateSelected = StartImmediate.IsChecked.Value;
            ViewModel.ConfigInfoCharacteristic.PushButtonStartSelected = StartPushButton.IsChecked.Value;
            ViewModel.ConfigInfoCharacteristic.DelayedStartSelected = StartDelayed.IsChecked.Value;
            // The delayed-start settings are shown only while the delayed option is selected.
            ViewModel.DelayedStartVisible = ViewModel.ConfigInfoCharacteristic.DelayedStartSelected;
        }

        private void StopMode_StateChanged(object sender, StateChangedEventArgs e)
        {
            ViewModel.ConfigInfoCharacteristic.NeverStopSelected = StopNever.IsChecked.Value;
            ViewModel.ConfigInfoCharacteristic.PushButtonStopSelected = StopPushButton.IsChecked.Value;
        }

        private void MemoryMode_StateChanged(object sender, StateChangedEventArgs e)
        {
            ViewModel.ConfigInfoCharacteristic.WrapWhenFullSelected = WrapWhenFull.IsChecked.Value;
            ViewModel.ConfigInfoCharacteristic.StopWhenFullSelected = StopWhenFull.IsChecked.Value;
        }

        private void UOM_StateChanged(object sender, StateChangedEventArgs e)
        {
            bool fahrenheitChecked = UOM_F.IsChecked.Value;
            bool celsiusChecked = UOM_C.IsChecked.Value;

            //only one temperature scale should be checked at any time..do nothing if both selected
            if (fahrenheitChecked && celsiusChecked)
            {
                return;
            }
            else
            {
                if (fahrenheitChecked)
                    ViewModel.FahrenheitSelectedCommand.Execute(null);
                if (celsiusChecked)
                    ViewModel.CelsiusSelectedCommand.Execute(null);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs each time the page disappears, so the device is disconnected whenever the
            // page is left.
            ViewModel.DisconnectCommand.Execute(null);
        }


    }
}
