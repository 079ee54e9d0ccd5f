/*
 * Code-behind for the user list: it binds a UsersPageViewModel and forwards role filtering and
 * user selection to the view model. Only admins whose account service level is not None get the
 * Add toolbar button. A segmented selector passes its position to SelectedSegment. Each time the
 * page appears, it clears the list selection and reloads when a shared refresh flag is set.
 */
using System.Runtime.CompilerServices;
using BridaRa.Helper;
using BridaRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        private UsersPageViewModel ViewModel => BindingContext as UsersPageViewModel;

        public UsersPage(UsersPageViewModel vm, Services.IAuthenticationService authenticationService)
        {
            this.WireViewModel(vm);

            InitializeComponent();

            Padding = new Thickness(0, 0, 0, 0);

            if (authenticationService.LoggedInUser.IsAdmin)
            {

                if (authenticationService.LoggedInUser.Account.ServiceLevel != DeviceCloud.Domain.ServiceLevel.None)
                {

                    var addIconCommand = new ToolbarItem("Add", "ic_add.png", HandleActionAddNewUser);
                    addIconCommand.AutomationId = "Button_GoToAddUser";
                    ToolbarItems.Add(addIconCommand);
                }
            }

            // Order matters: index 0 is All, 1 Admins and 2 Users, and only the index reaches
            // SelectedSegment.
            ScopeSelector.ItemsSource = new System.Collections.Generic.List<string>()
            {
                "All",
                "Admins",
                "Users"
            };

            ScopeSelector.SelectionChanged += ScopeSelector_SelectionChanged;
        }

        private void ScopeSelector_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            ViewModel.SelectedSegment = e.Index;
        }

        private void HandleActionAddNewUser()
        {
            ViewModel.AddNewUser.Execute(null);
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this with null, which is skipped; non-null items must
            // be UserViewModel or the cast throws.
            if (e.SelectedItem != null)
            {
                ViewModel.SelectUser.Execute((Common.Xamarin.User.UserViewModel)e.SelectedItem);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Without this, returning to the page and tapping the same user again would not count
            // as a change.
            UsersList.SelectedItem = null;

            if (RefreshHelpers.NeedToRefreshUsersList)
            {
                ViewModel.RefreshCommand.Execute(null);
                // Reset after one refresh, so later appearances skip reloading until the flag is
                // set again.
                RefreshHelpers.NeedToRefreshUsersList = false;
            }

        }
    }
}
