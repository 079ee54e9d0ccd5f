/*
 * Backs the users list screen: it loads the account's users, keeps the full set in AllUsers and
 * shows a filtered copy in Users, and opens an add/edit page for a chosen or new user. Loading
 * starts in the constructor and on RefreshCommand through DoRefresh, which fetches with GetUsers
 * and then reapplies the current filter. Changing SearchTerm or SelectedSegment reruns
 * FilterUsers, which rebuilds Users from AllUsers. Load errors are shown as alerts rather than
 * thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Common.DeviceCloud.APIClient.Models;
using Common.Xamarin.Extensions;
using Common.Xamarin.Services;
using Common.Xamarin.User;
using Common.Xamarin.Utils;
using Newtonsoft.Json;
using BridaRa.Services;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Collections.Generic;
using Common.Xamarin;
using Refit;

namespace BridaRa.ViewModels
{
    public class UsersPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Not called here; it is handed to every add/edit view model this screen creates.
        /// </summary>
        private readonly Func<Task> _onLoggedInUserDeletedFunc;
        private readonly IAuthenticationService _authenticationService;
        private readonly IDataService _dataService;
        private readonly UserService _userService;
        private readonly IUserDialogs _dialogService;
        /// <summary>
        /// Optional hook that may be null; GoToAddEditUserVm runs it on each new editor view model
        /// before its page is pushed.
        /// </summary>
        private readonly Action<AddEditUserPageViewModel> _modifySingleUserViewModelAction;
        /// <summary>
        /// The full list from the last load; FilterUsers only reads it, so clearing a search
        /// restores every user without a new fetch.
        /// </summary>
        public ObservableCollection<UserViewModel> AllUsers { get; set; } = new ObservableCollection<UserViewModel>();


        public UsersPageViewModel(Func<Task> onLoggedInUserDeletedFunc,
                                  IAuthenticationService authenticationService,
                                  IDataService dataService,
                                  UserService userService,
                                  IUserDialogs dialogService,
                                  Action<AddEditUserPageViewModel> modifySingleUserViewModelAction = null)
        {
            _onLoggedInUserDeletedFunc = onLoggedInUserDeletedFunc;
            _authenticationService = authenticationService;
            _dataService = dataService;
            _userService = userService;
            _dialogService = dialogService;
            _modifySingleUserViewModelAction = modifySingleUserViewModelAction;

            // DoRefresh is async void, so control returns here at its first await and the commands
            // below are assigned while the load is still running.
            this.DoRefresh();

            SelectUser = new Command<UserViewModel>(this.DoSelectUser);
            AddNewUser = new Command(DoAddNewUser);
            this.RefreshCommand = new Command(this.DoRefresh);
        }

        private bool _displayLocations = true;
        public bool DisplayLocations
        {
            get => _displayLocations;
            set => SetProperty(ref _displayLocations, value);
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// The filtered subset of AllUsers shown on screen; GetUsers replaces the whole collection,
        /// while FilterUsers clears and refills the same instance.
        /// </summary>
        private ObservableCollection<UserViewModel> _users = new ObservableCollection<UserViewModel>();
        public ObservableCollection<UserViewModel> Users
        {
            get => _users;
            set => SetProperty(ref _users, value);
        }

        private string _searchTerm = "";
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                // Filtering runs on every set, even when the value is unchanged.
                SetProperty(ref _searchTerm, value);
                this.FilterUsers(value);
            }
        }
        
        private int _selectedSegment;
        public int SelectedSegment
        {
            get => _selectedSegment;
            set
            {
                // Values below zero are ignored, keeping the previous segment and its filter.
                if (value > -1)
                {
                    SetProperty(ref _selectedSegment, value);
                    this.FilterUsers(this.SearchTerm);
                }
            }
        }

        private bool _addButtonVisible;
        public bool AddButtonVisible
        {
            get => _addButtonVisible;
            set => SetProperty(ref _addButtonVisible, value);
        }

        private bool _noMatchesFound;
        public bool NoMatchesFound
        {
            get => _noMatchesFound;
            set => SetProperty(ref _noMatchesFound, value);
        }

        public Command<UserViewModel> SelectUser { get; }
        public Command RefreshCommand { get; }
        public Command AddNewUser { get; }

        private void DoAddNewUser()
        {
            // Adding goes through the same editor path, with a blank UserViewModel.
            this.GoToAddEditUserVm(new UserViewModel());
        }

        private void DoSelectUser(UserViewModel u)
        {
            this.GoToAddEditUserVm(u);
        }

        private async void GoToAddEditUserVm(UserViewModel user)
        {
            // The editor gets the same services and deletion callback this screen was built with.
            var viewModel = new AddEditUserPageViewModel(
                this._authenticationService,
                this._userService,
                this._dataService,
                this._onLoggedInUserDeletedFunc,
                user);

            this._modifySingleUserViewModelAction?.Invoke(viewModel);
            // Pushed onto the current page's navigation stack, so going back returns to this list.
            await Application.Current.GetCurrentPageNavigation().PushAsync(new Views.AddEditUserPage(viewModel));
        }

        private async Task GetUsers()
        {
            try
            {
                this.IsBusy = true;

                this.Users.Clear();
                this.AllUsers.Clear();

                // Only administrators see the add button, and this is recomputed on every load.
                this.AddButtonVisible = (this._authenticationService.LoggedInUser.IsAdmin);

                // Get all users if account is not RAP and logged in user is admin,
                // If account if RAP, they should never see the users screen to get 500 response from backend...
                List<UserViewModel> users;
                if (this._authenticationService.LoggedInUser.IsAdmin && this._authenticationService.LoggedInUser.Account.ServiceLevel != DeviceCloud.Domain.ServiceLevel.ReadyAccess)
                {
                    users = await this._userService.GetAllUsers();
                }
                else
                {
                    // Everyone else gets a one-entry list holding only their own account, fetched
                    // by username.
                    users = new List<UserViewModel>() { await this._userService.GetCurrentUser(this._authenticationService.LoggedInUser.Username) };
                }
                // Users goes through its setter, which notifies bindings; AllUsers raises no
                // notification and is only read by FilterUsers.
                this.AllUsers = new ObservableCollection<UserViewModel>(users);
                this.Users = new ObservableCollection<UserViewModel>(users);
            }
            catch (ApiException ex)
            {
                var message = CommonStringResources.ApiErrorMessage;
                // When the API returned a body, it is read as ApiError, and a non-blank
                // description replaces the generic message; a body that is no ApiError keeps it.
                if (ex.HasContent)
                {
                    try
                    {
                        var error = JsonConvert.DeserializeObject<ApiError>(ex.Content);
                        if (!string.IsNullOrWhiteSpace(error?.ErrorDescription))
                        {
                            message = error.ErrorDescription;
                        }
                    }
                    catch (JsonException)
                    {
                    }
                }

                await this._dialogService.AlertAsync(message, CommonStringResources.ApiErrorTitle, "OK");
                return;
            }
            catch (Exception ex)
            {
                await this._dialogService.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.GeneralErrorTitle, "OK");
                return;
            }
            finally
            {
                // Runs after the early returns too, so a failed load still clears the busy flag
                // and, with Users emptied above, shows the no-matches state.
                this.IsBusy = false;
                this.NoMatchesFound = Users.Count == 0;
            }
        }

        /// <summary>
        /// Rebuilds Users from AllUsers with a case-insensitive substring match on full name or
        /// e-mail, combined with the segment: 0 keeps everyone, 1 only admins, 2 only non-admins,
        /// and any other value yields an empty list. Example: the term "ANN" becomes "ann" and
        /// matches "Joanne Smith".
        /// </summary>
        public void FilterUsers(string searchTerm)
        {
            // A null term is treated like an empty one, which matches every user in the segment.
            if (searchTerm == null)
            {
                searchTerm = "";
            }
            else
            {
                searchTerm = searchTerm.ToLower();
            }

            this.Users.Clear();

            foreach (var user in AllUsers)
            {
                switch (_selectedSegment)
                {
                    case 0:
                        if (searchTerm == "")
                        {
                            Users.Add(user);
                        }
                        else if (user.FullName.ToLower().Contains(searchTerm) ||
                                 user.Email.ToLower().Contains(searchTerm))
                        {
                            Users.Add(user);
                        }
                        break;

                    case 1:
                        if (searchTerm == "")
                        {
                            if (user.IsAdmin)
                            {
                                Users.Add(user);
                            }
                        }
                        else if (user.FullName.ToLower().Contains(searchTerm) ||
                                 user.Email.ToLower().Contains(searchTerm))
                        {
                            if (user.IsAdmin)
                            {
                                Users.Add(user);
                            }
                        }
                        break;

                    case 2:
                        if (searchTerm == "")
                        {
                            if (!user.IsAdmin)
                            {
                                Users.Add(user);
                            }
                        }
                        else if (user.FullName.ToLower().Contains(searchTerm) ||
                                 user.Email.ToLower().Contains(searchTerm))
                        {
                            if (!user.IsAdmin)
                            {
                                Users.Add(user);
                            }
                        }
                        break;
                }
            }

            // The empty-state flag follows the filtered result, not AllUsers.
            NoMatchesFound = Users.Count == 0;

        }

        /// <summary>
        /// IsRefreshing is true only while GetUsers runs; the filter is reapplied afterwards
        /// because GetUsers fills Users with the unfiltered list.
        /// </summary>
        private async void DoRefresh()
        {
            this.IsRefreshing = true;
            await GetUsers();
            this.IsRefreshing = false;
            this.FilterUsers(this.SearchTerm);
        }
    }
}
