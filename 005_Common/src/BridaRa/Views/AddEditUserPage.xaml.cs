/*
 * Code-behind for the user edit/create form: it wires keyboard focus, the country picker and the
 * buttons to an AddEditUserPageViewModel. Completed events move focus field by field toward the
 * phone entry. The picker pushes the chosen dial code into the view model, and the save, cancel
 * and delete buttons forward to its commands.
 */
using System;
using BridaRa.Helper;
using BridaRa.Models;
using BridaRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaRa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEditUserPage : ContentPage
	{
        /// <summary>
        /// Casts the binding context on every access, so it is null unless the context is an
        /// AddEditUserPageViewModel; all handlers below rely on it being one.
        /// </summary>
        private AddEditUserPageViewModel ViewModel => BindingContext as AddEditUserPageViewModel;

		public AddEditUserPage(AddEditUserPageViewModel vm)
		{
			this.WireViewModel(vm);

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);
            Padding = new Thickness(0, 15, 0, 0);

            // Return on each field moves focus onward: first name, last name, email, password,
            // confirmation, then phone.
            firstNameEntry.Completed += (sender, e) =>
            {
                firstNameEntry.Unfocus();
                lastName.Focus();
            };

            lastName.Completed += (sender, e) =>
            {
                lastName.Unfocus();
                emailEntry.Focus();
            };

            emailEntry.Completed += (sender, e) =>
            {
                emailEntry.Unfocus();
                passwordEntry.Focus();
            };

            passwordEntry.Completed += (sender, e) =>
            {
                passwordEntry.Unfocus();
                confirmPasswordEntry.Focus();
            };


            confirmPasswordEntry.Completed += (sender, e) =>
            {
                confirmPasswordEntry.Unfocus();
                phoneEntry.Focus();
            };

            // A single tap on the label focuses the picker, which brings up its country list.
            CountryCodeLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { DailCodeLabel.Focus(); }),
                NumberOfTapsRequired = 1
            });

            DailCodeLabel.SelectedIndexChanged += (sender, e) => {

                var picker = (Picker)sender;
                Country item = picker.SelectedItem as Country;

                ViewModel.DialCode = item.dial_code;
            };

            // Each button passes itself as the command parameter.
            switchButton.Clicked += switchCommand;
            cancel.Clicked += close;
            delete.Clicked += (sender, e) =>
            {
                ViewModel.DeleteCommand.Execute(sender);
            };
           
		}
        private void switchCommand(object sender, EventArgs e)
        {
            ViewModel.EditSaveCommand.Execute(sender);
        }

        private void close(object sender, EventArgs e)
        {
            ViewModel.CancelCommand.Execute(sender);
        }

    }
}
