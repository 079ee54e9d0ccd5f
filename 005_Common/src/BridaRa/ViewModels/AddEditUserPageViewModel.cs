/*
 * Drives the add/edit user screen. On navigation it loads the country dial-code list from an
 * embedded JSON resource. It then loads one of three users: a blank user on the logged-in account,
 * an existing user fetched by id, or, for non-administrators, the logged-in user. It copies that
 * user's flags, phone and unit preferences into bindable properties. The notification, phone and
 * dial-code setters write straight into SelectedUser, while the unit checkboxes and location
 * selections are folded back into it only by SetFields during save. Saving runs ValidateFields,
 * then SetFields, then an add or edit call chosen by SelectedUser.Id, and pops the page; deleting
 * asks for confirmation first and passes self-deletion to a callback given to the constructor.
 */
using Acr.UserDialogs;
using Common.Xamarin;
using Common.Xamarin.Extensions;
using Common.Xamarin.Services;
using Common.Xamarin.User;
using Common.Xamarin.User.Location;
using Common.Xamarin.User.Preferences;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BridaRa.Helper;
using BridaRa.Models;
using BridaRa.Services;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Common.Xamarin.UserDialogs;

namespace BridaRa.ViewModels
{
    /// <summary>
    /// View model for the add/edit user page; SelectedUser is the one object that is edited,
    /// validated and sent to UserService, and each bindable toggle either writes into it live or is
    /// merged into it at save time.
    /// </summary>
    public class AddEditUserPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the full location list for administrators and reloads device models after the
        /// logged-in user saves their own record.
        /// </summary>
        private readonly IDataService _dataService;
        private readonly UserService _userService;

        /// <summary>
        /// Visibility flag for the locations section; like the two below, its backing field is
        /// declared further down with an initial value of true.
        /// </summary>
        public bool DisplayLocations
        {
            get { return _displayLocations; }
            set { SetProperty(ref _displayLocations, value); }
        }

        public bool DisplayAlerts
        {
            get { return _displayAlerts; }
            set { SetProperty(ref _displayAlerts, value); }
        }

        public bool DisplayUnitsOfMeasure
        {
            get { return _displayUnitsOfMeasure; }
            set { SetProperty(ref _displayUnitsOfMeasure, value); }
        }

        /// <summary>
        /// _allLocations holds what an administrator may assign (every valid account location) and
        /// _userLocations what SelectedUser already has; GetLocations rebuilds both on each load.
        /// </summary>
        private List<LocationItem> _allLocations;
        private List<LocationItem> _userLocations;

        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// User passed in by the caller; only its Account and Id are read, to choose between add
        /// mode (Id forced to -1) and loading an existing user.
        /// </summary>
        private UserViewModel CurrentUser;

        private string _userFullName;

        /// <summary>
        /// Run by Delete in place of the usual refresh-and-pop when the deleted user is the one
        /// logged in.
        /// </summary>
        private readonly Func<Task> _onLoggedInUserDeletedFunc;

        /// <summary>
        /// Country entries deserialized in LoadUser; DoShowCountriesList lists them by name and the
        /// PhoneNumber getter looks up a display mask by dial_code.
        /// </summary>
        private List<Country> _countriesList;
        public List<Country> CountriesList
        {
            get { return _countriesList; }
            set { SetProperty(ref _countriesList, value); }
        }


        private List<string> _countriesListNames;
        public List<string> CountriesListNames
        {
            get { return _countriesListNames; }
            set { SetProperty(ref _countriesListNames, value); }
        }

        private string _dialCode;
        /// <summary>
        /// The getter reads SelectedUser.CountryCode rather than _dialCode, so the user model holds
        /// the real value and _dialCode only feeds SetProperty; the setter needs SelectedUser to be
        /// non-null, which the constructor ensures by assigning an empty model.
        /// </summary>
        public string DialCode
        {
            get { return SelectedUser?.CountryCode; }
            set
            {
                SetProperty(ref _dialCode, value);
                SelectedUser.CountryCode = _dialCode;
            }
        }

        private string phoneNumber;
        public string PhoneNumber
        {
            // Formats only numbers that reduce to exactly 10 digits: the stored value is parsed as
            // a 64-bit integer and printed with the mask of the country whose dial_code matches
            // DialCode. If DialCode is null it is first set to +1, which also writes +1 into
            // SelectedUser.CountryCode just by reading this property.
            get
            {
                try
                {
                    Regex digitsOnly = new Regex(@"\D");
                    var justNum = digitsOnly.Replace(SelectedUser.PhoneNumber, "");
                    if (justNum.Length == 10)
                    {
                        if (DialCode == null) { DialCode = "+1"; }
                        string mask = CountriesList.FirstOrDefault(x => x.dial_code == DialCode).mask;
                        // Convert.ToInt64 parses the raw stored value, not justNum, so a 10-digit
                        // number stored with separators such as (555) 123-4567 throws here and the
                        // catch returns it unchanged; a dial code with no matching country makes
                        // FirstOrDefault return null and ends the same way.
                        return Convert.ToInt64(SelectedUser.PhoneNumber).ToString(mask);
                    }
                    else
                    {
                        // Numbers of any other digit count are shown exactly as stored.
                        return SelectedUser.PhoneNumber; 
                    }
                }
                catch (Exception)
                {
                    // Also covers a null SelectedUser or a null stored number, returning null
                    // instead of letting the exception escape.
                    return SelectedUser?.PhoneNumber;
                }
            }
            // Stores the typed text unformatted in SelectedUser.PhoneNumber; SetFields later
            // copies the getter's formatted result back at save.
            set
            {
                SetProperty(ref phoneNumber, value);
                SelectedUser.PhoneNumber = phoneNumber;
            }
        }

        private string _selectedItem;
        public string SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        private UserViewModel _selectedUser;
        public UserViewModel SelectedUser
        {
            get { return _selectedUser; }
            set { SetProperty(ref _selectedUser, value); }
        }

        public string UserFullName
        {
            get { return _userFullName; }
            set { SetProperty(ref _userFullName, value); }
        }

        /// <summary>
        /// Mirrors the account-level SMS flag set in LoadUser; it stays false when SelectedUser has
        /// no Account.
        /// </summary>
        private bool _isSmsAdded;
        public bool IsSmsAdded
        {
            get { return _isSmsAdded; }
            set { SetProperty(ref _isSmsAdded, value); }
        }

        private List<LocationItem> _locationItems;
        public List<LocationItem> LocationItems
        {
            get { return _locationItems; }
            set { SetProperty(ref _locationItems, value); }
        }

        private string _locationLabel;
        public string LocationLabel
        {
            get { return _locationLabel; }
            set { SetProperty(ref _locationLabel, value); }
        }

        /// <summary>
        /// Kept apart from SelectedUser.IsAdmin and copied into it only by SetFields, so toggling
        /// it changes nothing until save.
        /// </summary>
        private bool _isAdmin;

        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { SetProperty(ref _isAdmin, value); }
        }

        /// <summary>
        /// True only when the logged-in user is an administrator, as set in LoadUser.
        /// </summary>
        private bool _isAdminCheckboxVisible;
        public bool IsAdminCheckboxVisble
        {
            get { return _isAdminCheckboxVisible; }
            set { SetProperty(ref _isAdminCheckboxVisible, value); }
        }

        /// <summary>
        /// Computed once in LoadUser from the edited user, the logged-in user and the account's
        /// service level.
        /// </summary>
        private bool _isDeleteVisible;
        public bool IsDeleteVisble
        {
            get { return _isDeleteVisible; }
            set { SetProperty(ref _isDeleteVisible, value); }
        }

        private bool _emailSelected;

        /// <summary>
        /// Like PushSelected and SmsSelected, the setter pushes the value into SelectedUser at
        /// once, so SelectedUser must be assigned before these are set; SetFields copies them again
        /// on save.
        /// </summary>
        public bool EmailSelected
        {
            get { return _emailSelected; }
            set
            {
                SetProperty(ref _emailSelected, value);
                SelectedUser.IsEmailEnabled = value;
            }
        }

        private bool _pushSelected;
        public bool PushSelected
        {
            get { return _pushSelected; }
            set
            {
                SetProperty(ref _pushSelected, value);
                SelectedUser.IsPushEnabled = value;
            }
        }

        private bool _smsSelected;
        public bool SmsSelected
        {
            get { return _smsSelected; }
            set
            {
                SetProperty(ref _smsSelected, value);
                SelectedUser.IsSmsEnabled = value;
            }
        }

        private bool _displayLocations = true;
        private bool _displayAlerts = true;
        private bool _displayUnitsOfMeasure = true;

        #region Unit of Measure Checkbox Fields
        private bool _fahrenheitSelected;
        /// <summary>
        /// Unlike the notification toggles, the five unit flags do not touch SelectedUser;
        /// SetFields reads them at save to choose the temperature and pressure preferences.
        /// </summary>
        public bool FahrenheitSelected
        {
            get { return _fahrenheitSelected; }
            set
            {
                SetProperty(ref _fahrenheitSelected, value);
            }
        }

        private bool _celsiusSelected;
        public bool CelsiusSelected
        {
            get { return _celsiusSelected; }
            set
            {
                SetProperty(ref _celsiusSelected, value);
            }
        }

        private bool _millibarsSelected;
        public bool MillibarsSelected
        {
            get { return _millibarsSelected; }
            set
            {
                SetProperty(ref _millibarsSelected, value);
            }
        }

        private bool _inchesMercurySelected;
        public bool InchesMercurySelected
        {
            get { return _inchesMercurySelected; }
            set
            {
                SetProperty(ref _inchesMercurySelected, value);
            }
        }

        private bool _millimetersMercurySelected;
        public bool MillimetersMercurySelected
        {
            get { return _millimetersMercurySelected; }
            set
            {
                SetProperty(ref _millimetersMercurySelected, value);
            }
        }
        #endregion Unit of Measure Checkbox Fields

        /// <summary>
        /// userViewModel defaults to null, but Initialize reads CurrentUser.Account, so callers
        /// must pass one; a user with no Account opens the page in add mode. SelectedUser starts as
        /// an empty model so the write-through setters have a target before LoadUser runs.
        /// </summary>
        public AddEditUserPageViewModel(IAuthenticationService authenticationService, UserService userService, IDataService dataService, Func<Task> onLoggedInUserDeletedFunc, UserViewModel userViewModel = null)
        {
            _authenticationService = authenticationService;
            _dataService = dataService;
            _userService = userService;
            _onLoggedInUserDeletedFunc = onLoggedInUserDeletedFunc;
            CurrentUser = userViewModel;
            SelectedUser = new UserViewModel();
            // HandleCountryCode and EditSaveCommand both run the same validate-and-save path.
            HandleCountryCode = new Command(DoAddOrEditUser);
            EditSaveCommand = new Command(DoAddOrEditUser);
            LocationSelected = new Command<LocationItem>(SelectLocation);
            CancelCommand = new Command(Cancel);
            DeleteCommand = new Command(Delete);
            ShowCountriesListCommand = new Command(DoShowCountriesList);
        }
        public Command HandleCountryCode { get; }
        public Command EditSaveCommand { get; }
        public Command<LocationItem> LocationSelected { get; }

        public Command DeleteCommand { get; }
        public Command CancelCommand { get; }
        public Command ShowCountriesListCommand { get; }

        /// <summary>
        /// Shows an action sheet with one entry per country name; choosing an entry runs the
        /// closure from CountryCodeSelected, which sets DialCode and so SelectedUser.CountryCode.
        /// It enumerates CountriesList, so LoadUser must have filled it first.
        /// </summary>
        private void DoShowCountriesList()
        {
            var config = new ActionSheetConfig();
            config.Title = "Select a country";
            foreach (Country country in CountriesList)
            {
                config.Add(country.name, CountryCodeSelected(country.dial_code));
            }
            config.SetCancel("Cancel", null);
            UserDialogs.Instance.ActionSheet(config);
        }

        /// <summary>
        /// Builds a separate action for each country so each sheet entry captures its own value;
        /// the argument is the country's dial_code, which becomes DialCode when the entry is
        /// tapped.
        /// </summary>
        private Action CountryCodeSelected(string dialCode)
        {
            void SetDialCode()
            {
                 DialCode = dialCode;
            }
            return SetDialCode;
        }

        /// <summary>
        /// Loading starts on every navigation to the page, so returning to it reloads the user and
        /// resets the bound toggles from it.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            await Initialize();
        }

        /// <summary>
        /// An account-less CurrentUser is given Id -1, which LoadUser and the delete-visibility
        /// rule treat as a new user; LoadUser runs under a full-screen indicator and IsBusy is
        /// cleared once that request returns.
        /// </summary>
        private async Task Initialize()
        {

            IsBusy = true;
            if (CurrentUser.Account == null)
            {
                CurrentUser.Id = -1;
            }
            await UserDialogs.Instance.HandleRequestsAsync(RequestLoadingIndicator.FullScreen, () => LoadUser(CurrentUser.Id));

            IsBusy = false;

        }

        /// <summary>
        /// Three cases: an administrator adding (id -1) gets a blank user on the administrator's
        /// account with dial code +1; an administrator editing fetches the user by id; anyone else
        /// edits the logged-in user, whatever id was passed. Loaded users have both password fields
        /// set to CensoredPassword, which ValidateFields and SetFields treat as an unchanged
        /// password.
        /// </summary>
        private async Task LoadUser(long id)
        {
            // The country list is read again from the embedded resource on every load.
            string Json = await typeof(AddEditUserPageViewModel).Assembly.GetManifestResourceStream("Common.Xamarin.User.Location.countriesCodes.json").ReadAllTextAsync();
            CountriesList = JsonConvert.DeserializeObject<List<Country>>(Json);

            IsAdminCheckboxVisble = _authenticationService.LoggedInUser.IsAdmin;

            if (_authenticationService.LoggedInUser.IsAdmin)
            {

                if (id == -1)
                {
                    SelectedUser = new UserViewModel()
                    {
                        Account = _authenticationService.LoggedInUser.Account,
                        AccountId = _authenticationService.LoggedInUser.AccountId
                    };

                    // Setting DialCode writes +1 into the new user's CountryCode.
                    DialCode = "+1";
                }
                else
                {
                    using (UserDialogs.Instance.Loading(null, null, null, true))
                    {
                        SelectedUser = await _userService.GetUser(id);
                    }
                    SelectedUser.Password = CommonStringResources.CensoredPassword;
                    SelectedUser.ConfirmPassword = CommonStringResources.CensoredPassword;
                    // Routed through DialCode so _dialCode and SelectedUser.CountryCode agree.
                    DialCode = SelectedUser.CountryCode;
                }
            }
            else
            {
                SelectedUser = _authenticationService.LoggedInUser;
                SelectedUser.Password = CommonStringResources.CensoredPassword;
                SelectedUser.ConfirmPassword = CommonStringResources.CensoredPassword;
            }

            // Delete is hidden for new users (id -1). Otherwise it shows when the logged-in user
            // is an administrator on any service level other than Basic, or when the edited user
            // is the logged-in user; for example, an administrator on Basic sees no Delete for
            // someone else but does see it for their own record.
            IsDeleteVisble = id != -1 && ((_authenticationService.LoggedInUser.IsAdmin &&
                _authenticationService.LoggedInUser.Account.ServiceLevel != ServiceLevel.Basic) || (SelectedUser.Id == _authenticationService.LoggedInUser.Id));

            // These assignments must follow the assignment of SelectedUser above, because the
            // notification setters and PhoneNumber write back into it; PhoneNumber here just
            // stores the same raw value again.
            IsAdmin = SelectedUser.IsAdmin;
            EmailSelected = SelectedUser.IsEmailEnabled;
            PushSelected = SelectedUser.IsPushEnabled;
            SmsSelected = SelectedUser.IsSmsEnabled;
            UserFullName = SelectedUser.FullName;
            PhoneNumber = SelectedUser.PhoneNumber;

            // Each flag compares against the saved preference; with no preferences the defaults
            // make Celsius and Millibars the checked options.
            FahrenheitSelected = GetUoM() == UnitOfMeasure.Fahrenheit;
            CelsiusSelected = GetUoM() == UnitOfMeasure.Celsius;
            MillibarsSelected = GetPressureUoM() == PressureUnitOfMeasure.Millibars;
            InchesMercurySelected = GetPressureUoM() == PressureUnitOfMeasure.InchesMercury;
            MillimetersMercurySelected = GetPressureUoM() == PressureUnitOfMeasure.MillimetersMercury;

            if (SelectedUser.Account?.IsSMSEnabled != null)
            {
                IsSmsAdded = SelectedUser.Account.IsSMSEnabled;
            }
            // Built last because GetAllLocations marks items against SelectedUser's locations,
            // which only now belong to the loaded user.
            await GetLocations();

        }

        /// <summary>
        /// Returns the unit of the first preference whose DataTypeName matches the Temperature
        /// string; a null or empty preference list falls back to Celsius. GetPressureUoM follows
        /// the same rule for Pressure, with Millibars as the fallback.
        /// </summary>
        private UnitOfMeasure GetUoM()
        {
            var prefs = SelectedUser.UserPreferences;

            // Get User Preferences
            if (prefs?.Count > 0)
            {
                var pref = prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Temperature);
                return pref.GetUomEnum();
            }
            else
            {
                return UnitOfMeasure.Celsius;
            }

        }

        private PressureUnitOfMeasure GetPressureUoM()
        {
            var prefs = SelectedUser.UserPreferences;

            // Get User Preferences
            if (prefs?.Count > 0)
            {
                var pref = prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Pressure);
                return pref.GetPressureUomEnum();
            }
            else
            {
                return PressureUnitOfMeasure.Millibars;
            }

        }


        /// <summary>
        /// Validation runs before the busy indicator, so a failure only shows an alert and leaves
        /// the page open. Inside the full-screen request, SetFields merges the form into
        /// SelectedUser, then Id 0 means add and any other Id means edit. When the edited user is
        /// the logged-in one, the session's user and the device models are reloaded afterwards. The
        /// users list is flagged for refresh before the page is popped.
        /// </summary>
        private async void DoAddOrEditUser()
        {
            if (!ValidateFields())
            {
                return;
            }

            IsBusy = true;

            await UserDialogs.Instance.HandleRequestsAsync(RequestLoadingIndicator.FullScreen, async () =>
            {
                SetFields();

                if (SelectedUser.Id == 0)
                {
                    await _userService.AddNewUser(SelectedUser);
                }
                else
                {
                    await _userService.EditUser(SelectedUser);
                    if (_authenticationService.LoggedInUser.Id == SelectedUser.Id)
                    {
                        await _authenticationService.UpdateLoggedInUserAsync();
                        await _dataService.UpdateDeviceModelsAsync();
                    }
                }

                RefreshHelpers.NeedToRefreshUsersList = true;
                await Application.Current.GetCurrentPageNavigation().PopAsync();
            });

            IsBusy = false;

        }

        /// <summary>
        /// Runs only after ValidateFields has passed. Copies every form flag into SelectedUser and
        /// replaces UserLocations with the locations of the selected items in LocationItems, which
        /// GetLocations always sets to a list. A password still equal to CensoredPassword is set to
        /// null in both fields, so the placeholder is not sent as a new password.
        /// </summary>
        private void SetFields()
        {
            // Reads the formatting getter, so a stored value of exactly 10 bare digits is saved in
            // the selected country's mask format.
            SelectedUser.PhoneNumber = PhoneNumber;
            SelectedUser.CountryCode = DialCode;
            SelectedUser.IsAdmin = IsAdmin;
            SelectedUser.IsEmailEnabled = EmailSelected;
            SelectedUser.IsPushEnabled = PushSelected;
            SelectedUser.IsSmsEnabled = SmsSelected;
            SelectedUser.UserLocations = LocationItems.Where(x => x.Selected).Select(l => l.Location).ToList();

            if (SelectedUser.Password == CommonStringResources.CensoredPassword)
            {
                SelectedUser.Password = null;
                SelectedUser.ConfirmPassword = null;
            }

            // Preferences are rebuilt from the unit checkboxes here rather than in their setters.
            List<UserPreferenceViewModel> prefs = SelectedUser.UserPreferences;

            //If the user does not have preferences, add defaults for all the checkboxes
            if (prefs == null)
            {
                // A user without a preference list gets a new one. It holds the chosen temperature
                // (Celsius when CelsiusSelected, otherwise Fahrenheit), the chosen pressure
                // (Millibars, then Inches Mercury, otherwise Millimeters Mercury), one fixed
                // humidity entry and two fixed carbon dioxide entries. The Id and UomId values are
                // written exactly as listed.
                prefs = new List<UserPreferenceViewModel>();

                //Temperature preference
                if (CelsiusSelected)
                {
                    prefs.Add(new UserPreferenceViewModel() { Id = 6, DataTypeName = CommonStringResources.Temperature, UnitName = "Celsius", UnitLabel = "C", UserId = SelectedUser.Id, UomId = 6 });
                }
                else //Fahrenheit
                {
                    prefs.Add(new UserPreferenceViewModel() { Id = 7, DataTypeName = CommonStringResources.Temperature, UnitName = "Fahrenheit", UnitLabel = "F", UserId = SelectedUser.Id, UomId = 7 });
                }

                //Pressure preference
                if (MillibarsSelected)
                {
                    prefs.Add(new UserPreferenceViewModel() { Id = 11, DataTypeName = CommonStringResources.Pressure, UnitName = "Millibars", UnitLabel = "mb", UserId = SelectedUser.Id, UomId = 11 });
                }
                else if (InchesMercurySelected)
                {
                    prefs.Add(new UserPreferenceViewModel() { Id = 12, DataTypeName = CommonStringResources.Pressure, UnitName = "Inches Mercury", UnitLabel = "inHg", UserId = SelectedUser.Id, UomId = 12 });
                }
                else
                {
                    prefs.Add(new UserPreferenceViewModel() { Id = 13, DataTypeName = CommonStringResources.Pressure, UnitName = "Millimeters Mercury", UnitLabel = "mmHg", UserId = SelectedUser.Id, UomId = 13 });
                }

                //Hardcoding in %RH and CO2
                prefs.Add(new UserPreferenceViewModel() { Id = 8, DataTypeName = CommonStringResources.Humidity, UnitName = "RH %", UnitLabel = "%", UserId = SelectedUser.Id, UomId = 8 });

                prefs.Add(new UserPreferenceViewModel() { Id = 17, DataTypeName = "Carbon Dioxide", UnitName = "PPM CO₂", UnitLabel = "ppm", UserId = SelectedUser.Id, UomId = 17 });

                prefs.Add(new UserPreferenceViewModel() { Id = 18, DataTypeName = "Carbon Dioxide - %CO₂", UnitName = "%CO₂", UnitLabel = "%CO₂", UserId = SelectedUser.Id, UomId = 18 });
            }
            else
            {
                //Update the existing preferences

                //Temperature preference
                if (FahrenheitSelected)
                {
                    // An existing list is edited in place: the first Temperature entry gets
                    // Fahrenheit when FahrenheitSelected and Celsius otherwise. The first Pressure
                    // entry follows the same Millibars, Inches Mercury, Millimeters Mercury order
                    // as above, and all other entries are left as they are.
                    prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Temperature).UpdateUom(UnitOfMeasure.Fahrenheit);
                }
                else
                {
                    prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Temperature).UpdateUom(UnitOfMeasure.Celsius);
                }

                //Pressure preference
                if (MillibarsSelected)
                {
                    prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Pressure).UpdateUom(PressureUnitOfMeasure.Millibars);
                }
                else if (InchesMercurySelected)
                {
                    prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Pressure).UpdateUom(PressureUnitOfMeasure.InchesMercury);
                }
                else
                {
                    prefs.FirstOrDefault(arg => arg.DataTypeName == CommonStringResources.Pressure).UpdateUom(PressureUnitOfMeasure.MillimetersMercury);
                }
            }

            // Attaches the newly built list when one was created above; for an existing list it
            // assigns the same list back.
            SelectedUser.UserPreferences = prefs;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows one alert (not
        /// awaited) and returns false. Every password rule except "not empty" is skipped while the
        /// password still equals CensoredPassword, so an existing user can be saved without
        /// retyping it.
        /// </summary>
        private bool ValidateFields()
        {
            if (string.IsNullOrEmpty(SelectedUser.FirstName))
            {
                UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.FirstNameError, "OK");
                return false;
            }

            if (string.IsNullOrEmpty(SelectedUser.LastName))
            {
                UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.LastNameError, "OK");
                return false;
            }

            if (string.IsNullOrEmpty(SelectedUser.Password))
            {
                UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.PasswordError, "OK");
                return false;
            }

            // A changed password needs a confirmation, at least 6 characters, a digit, one of the
            // listed special characters, a letter and a matching confirmation. Example: abc123
            // passes the length and digit checks but fails the special-character check, while
            // abc12! passes all four content checks.
            if (SelectedUser.Password != CommonStringResources.CensoredPassword)
            {
                if (string.IsNullOrEmpty(SelectedUser.ConfirmPassword))
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.ConfirmError, "OK");
                    return false;
                }
            }

            if (SelectedUser.Password != CommonStringResources.CensoredPassword)
            {
                if (SelectedUser.Password.Length < 6)
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.PasswordLengthError, "OK");
                    return false;
                }
            }

            if (SelectedUser.Password != CommonStringResources.CensoredPassword)
            {
                // char.IsNumber accepts any Unicode numeric character, not only 0 to 9.
                if (!SelectedUser.Password.ToCharArray().Any(char.IsNumber))
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.PasswordNumberError, "OK");
                    return false;
                }
            }

            // Only these ASCII punctuation characters count as special; a space, quote, colon,
            // semicolon, slash, backslash or pipe does not.
            var specials = "!@#$%^&*(){}[]-_=+`~,<.>?".ToList();

            if (SelectedUser.Password != CommonStringResources.CensoredPassword)
            {
                if (!SelectedUser.Password.ToCharArray().Any(x => specials.Contains(x)))
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.PasswordSpecialCharError, "OK");
                    return false;
                }
            }

            if (SelectedUser.Password != CommonStringResources.CensoredPassword)
            {
                // char.IsLetter also accepts letters outside the Latin alphabet.
                if (!SelectedUser.Password.ToCharArray().Any(char.IsLetter))
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.PasswordLetterError, "OK");
                    return false;
                }
            }

            if (SelectedUser.Password != CommonStringResources.CensoredPassword)
            {
                if (SelectedUser.Password != SelectedUser.ConfirmPassword)
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.MatchingPassword, "OK");
                    return false;
                }
            }

            if (string.IsNullOrEmpty(SelectedUser.Email))
            {
                UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.EmailError, "OK");
                return false;
            }

            if (!EmailValidator.IsEmailVaild(SelectedUser.Email, true))
            {
                UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorMessage, CommonStringResources.EmailFormatMessage, "OK");
                return false;
            }
            // The 10-digit rule applies only to +1, +44 or no dial code. Digits are counted after
            // every non-digit is removed, so (555) 123-4567 passes and a missing number, treated
            // as empty, fails. Other dial codes accept any phone value, including none.
            if (SelectedUser.CountryCode == "+1" || SelectedUser.CountryCode == "+44" || SelectedUser.CountryCode == null)
            {
                Regex digitsOnly = new Regex(@"\D");

                if ((digitsOnly.Replace(SelectedUser.PhoneNumber ?? "", "")).Length != 10)
                {
                    UserDialogs.Instance.AlertAsync(CommonStringResources.GeneralErrorTitle, CommonStringResources.PhoneFormatMessage, "OK");
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// User locations are built first because GetAllLocations marks each account location as
        /// selected by looking it up in _userLocations. Non-administrators see only their own
        /// locations, all preselected. That same list also serves as _allLocations so
        /// SelectLocation can find the items.
        /// </summary>
        private async Task GetLocations()
        {
            _allLocations = new List<LocationItem>();
            _userLocations = new List<LocationItem>();

            GetUserLocations();

            if (_authenticationService.LoggedInUser.IsAdmin)
            {
                await GetAllLocations();
            }
            else
            {
                _allLocations = _userLocations;
            }

            LocationItems = _authenticationService.LoggedInUser.IsAdmin ? _allLocations : _userLocations;
            NameLocations();
        }


        /// <summary>
        /// A null result from the data service leaves _allLocations empty, so an administrator sees
        /// no locations. Entries with an Id of 0 or less, or with no name, are skipped.
        /// </summary>
        private async Task GetAllLocations()
        {
            var locations = await _dataService.GetAllLocations();

            if (locations == null)
            {
                return;
            }

            foreach (LocationViewModel location in locations)
            {
                if (location.Id > 0 && !string.IsNullOrEmpty(location.Name))
                {
                    // An item is preselected when exactly one of the user's locations has its Id;
                    // an Id listed twice in the user's locations gives a count of 2 and leaves the
                    // item unselected.
                    LocationItem item = new LocationItem()
                    {
                        Name = location.Name,
                        Location = location,
                        Selected = _userLocations.Count(x => x.Location.Id == location.Id) == 1 ? true : false
                    };
                    _allLocations.Add(item);
                }
            }
        }

        /// <summary>
        /// Wraps each of SelectedUser's locations as a preselected item, skipping those with an Id
        /// of 0 or less or with no name. Any exception shows a retrieve-data alert and keeps
        /// whatever items were added before it.
        /// </summary>
        private void GetUserLocations()
        {
            try
            {
                var locations = SelectedUser.UserLocations;

                if (locations == null)
                {
                    return;
                }

                foreach (LocationViewModel l in locations)
                {
                    if (l.Id > 0 && !string.IsNullOrEmpty(l.Name))
                    {
                        LocationItem item = new LocationItem
                        {
                            Name = l.Name,
                            Selected = true,
                            Location = l
                        };
                        _userLocations.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.AlertAsync(CommonStringResources.RetrieveDataErrorTitle, CommonStringResources.TryAgain, "OK");
            }
        }

        /// <summary>
        /// Called after loading and after each toggle so the label matches the number of selected
        /// items, formatted into CommonStringResources.LocationCount; with no list the count is 0.
        /// </summary>
        private void NameLocations()
        {
            if (LocationItems == null)
            {
                LocationLabel = string.Format(CommonStringResources.LocationCount, 0);
                return;
            }
            LocationLabel = string.Format(CommonStringResources.LocationCount, LocationItems.Count(x => x.Selected));
        }

        /// <summary>
        /// Toggles the tapped item only when its location Id is present in _allLocations, then
        /// refreshes the label. The tapped item itself is flipped rather than the match, which is
        /// the same object because LocationItems points at the list searched here.
        /// </summary>
        private void SelectLocation(LocationItem l)
        {
            LocationItem loc = _allLocations.FirstOrDefault(x => x.Location.Id == l.Location.Id);

            if (loc != null)
            {
                l.Selected = !l.Selected;
            }

            NameLocations();
        }

        /// <summary>
        /// Pops without saving, but values already written through the DialCode, PhoneNumber and
        /// notification setters remain in SelectedUser.
        /// </summary>
        private async void Cancel()
        {
            await Application.Current.GetCurrentPageNavigation().PopAsync();
        }

        /// <summary>
        /// Nothing happens unless the user confirms. Deleting the logged-in user runs the
        /// constructor's callback instead of popping; any other deletion flags the users list for
        /// refresh and pops the page.
        /// </summary>
        private async void Delete()
        {
            var response = await UserDialogs.Instance.ConfirmAsync(CommonStringResources.DeleteMessage, CommonStringResources.DeleteTitle,
                CommonStringResources.Yes, CommonStringResources.No);

            if (!response) { return; }

            IsBusy = true;
            await UserDialogs.Instance.HandleRequestsAsync(RequestLoadingIndicator.FullScreen, async () =>
            {
                await _userService.DeleteUser(SelectedUser.Id);

                if (SelectedUser.Id == _authenticationService.LoggedInUser.Id)
                {
                    await _onLoggedInUserDeletedFunc();
                }
                else
                {
                    RefreshHelpers.NeedToRefreshUsersList = true;
                    await Application.Current.GetCurrentPageNavigation().PopAsync();
                }
            });
            IsBusy = false;
        }
    }
}
