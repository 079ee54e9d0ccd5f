/*
 * Bindable user account model. Each editable value has a backing field and a setter that goes
 * through SetProperty, and a few read-only properties derive list display text and colours from
 * those values on every read. UserMappingExtensions copies it to and from the server model UserVm.
 */
using System.Collections.Generic;
using Acr.UserDialogs;
using Common.Xamarin.User.Location;
using Common.Xamarin.User.Preferences;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;
using Xamarin.Forms;

namespace Common.Xamarin.User
{
    public class UserViewModel : BaseViewModel
    {
        private long _accountId;
        public long AccountId
        {
            get => _accountId;
            set => SetProperty(ref _accountId, value);
        }

        /// <summary>
        /// Both chosen by IsAdmin: one of two fixed glyph characters and one of two branding
        /// colours inherited from BaseViewModel.
        /// </summary>
        public string UserIcon => IsAdmin ? "\uF505" : "\uF406";
        public Color UserIconColor => IsAdmin ? BrandingBoldColor : BrandingMediumColor;

        public string UserInfo
        {
            get
            {
                // With null UserLocations the text reads "0 Locations"; only a count of exactly
                // one uses the singular, so 1 gives "1 Location" and 3 gives "3 Locations".
                var locationString = "Locations";
                var locationCount = 0;

                if (UserLocations != null)
                {
                    locationCount = UserLocations.Count;
                    locationString = UserLocations.Count == 1 ? "Location" : "Locations";
                }

                // A fixed glyph character prefixes the count, matching the icon style of UserIcon.
                return $"\uF601 {locationCount} {locationString}";
            }
        }

        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        private bool _isAdmin;
        public bool IsAdmin
        {
            get => _isAdmin;
            set => SetProperty(ref _isAdmin, value);
        }

        private string _username;
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        private bool _isSmsEnabled;
        public bool IsSmsEnabled
        {
            get => _isSmsEnabled;
            set => SetProperty(ref _isSmsEnabled, value);
        }

        private bool _isPushEnabled;
        public bool IsPushEnabled
        {
            get => _isPushEnabled;
            set => SetProperty(ref _isPushEnabled, value);
        }

        private bool _isEmailEnabled;
        public bool IsEmailEnabled
        {
            get => _isEmailEnabled;
            set => SetProperty(ref _isEmailEnabled, value);
        }

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private string _confirmPassword;
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        private string _countryCode;
        public string CountryCode
        {
            get => _countryCode;
            set => SetProperty(ref _countryCode, value);
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        private AccountVm _account;
        public AccountVm Account
        {
            get => _account;
            set => SetProperty(ref _account, value);
        }

        /// <summary>
        /// The list instance itself is bound; adding to or removing from it does not go through the
        /// setter, whereas assigning a new list does.
        /// </summary>
        private List<LocationViewModel> _userLocations;
        public List<LocationViewModel> UserLocations
        {
            get => _userLocations;
            set => SetProperty(ref _userLocations, value);
        }

        private List<UserPreferenceViewModel> _userPreferences;
        public List<UserPreferenceViewModel> UserPreferences
        {
            get => _userPreferences;
            set => SetProperty(ref _userPreferences, value);
        }

        /// <summary>
        /// Id and Edit are plain auto-properties, so setting them does not go through SetProperty.
        /// </summary>
        public long Id { get; set; }
        public bool Edit { get; set; }
        
        /// <summary>
        /// A missing part leaves the space in place: FirstName "A" with a null LastName gives "A ".
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";
    }
}
