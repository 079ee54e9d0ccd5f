/*
 * Holds the sign-up form for a new account as bindable properties and converts it to and from the
 * API's RegisterViewModel. The parameterless constructor gives a blank form, the second
 * constructor fills the properties from an API model, and ToDataVM builds a new API model from the
 * current values. Every assignment in the class goes through a property setter, and each setter
 * calls SetProperty from BaseViewModel, so the backing fields are never written directly.
 */
using System.Linq;
using Common.Xamarin.Utils;

namespace Common.Xamarin.User.Accounts
{
    /// <summary>
    ///     This view model is used for registering a new account from a client (mobile device, desktop app, etc.)
    ///     It has a required constructor with no parameters because of the way that you have to wire things up in XAML.
    ///     There is a second constructor that takes in a RegisterViewModel so that you can instantiate one from an
    ///     API result or return value.  There is also a method to convert back to a RegisterViewModel.
    /// </summary>
    public class RegisterAccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties. In this class they are assigned only inside
        /// the property setters, through SetProperty, and never directly.
        /// </summary>
        private string _companyName;
        private string _countryCode;
        private string _country;
        private bool _isActive;
        private bool _isAnnualSubscription;
        private bool _isSMSEnabled;
        private bool _isTorbeRenEnabled;
        private bool _isEmailEnabled;
        private bool _isPushEnabled;
        private string _email;
        private bool _isAdmin;
        private string _userName;
        private bool _isUserSmsEnabled;
        private bool _isUserEmailEnabled;
        private bool _isUserPushEnabled;
        private string _firstName;
        private string _lastName;
        private string _password;
        private string _phoneNumber;

        public string CompanyName
        {
            get { return _companyName; }
            set { SetProperty(ref _companyName, value); }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set { SetProperty(ref _countryCode, value); }
        }

        public string Country
        {
            get { return _country; }
            set { SetProperty(ref _country, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        public bool IsAnnualSubscription
        {
            get { return _isAnnualSubscription; }
            set { SetProperty(ref _isAnnualSubscription, value); }
        }

        public bool IsSMSEnabled
        {
            get { return _isSMSEnabled; }
            set { SetProperty(ref _isSMSEnabled, value); }
        }

        public bool IsTorbeRenEnabled
        {
            get { return _isTorbeRenEnabled; }
            set { SetProperty(ref _isTorbeRenEnabled, value); }
        }

        public bool IsEmailEnabled
        {
            get { return _isEmailEnabled; }
            set { SetProperty(ref _isEmailEnabled, value); }
        }

        public bool IsPushEnabled
        {
            get { return _isPushEnabled; }
            set { SetProperty(ref _isPushEnabled, value); }
        }
        
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { SetProperty(ref _isAdmin, value); }
        }
        
        /// <summary>
        /// The default constructor does not set this, so it stays null until it is bound or copied
        /// from an API model, and ToDataVM then sends null.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public bool IsUserSmsEnabled
        {
            get { return _isUserSmsEnabled; }
            set { SetProperty(ref _isUserSmsEnabled, value); }
        }

        public bool IsUserEmailEnabled
        {
            get { return _isUserEmailEnabled; }
            set { SetProperty(ref _isUserEmailEnabled, value); }
        }

        public bool IsUserPushEnabled
        {
            get { return _isUserPushEnabled; }
            set { SetProperty(ref _isUserPushEnabled, value); }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }
        

        /// <summary>
        /// Kept as entered, in plain text, and copied unchanged in both directions by the
        /// converting constructor and ToDataVM.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetProperty(ref _phoneNumber, value); }
        }
        
        /// <summary>
        /// Second password entry. The default constructor starts it as an empty string, and both
        /// conversions carry it next to Password, so the API model receives both values.
        /// </summary>
        public string _confirmPassword = default(string);

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { SetProperty(ref _confirmPassword, value); }
        }

        /// <summary>
        /// Defaults to 0 and is not part of either conversion below, so a value set here stays on
        /// the client model.
        /// </summary>
        public int _partnerId = default(int);

        public int PartnerId
        {
            get { return _partnerId; }
            set { SetProperty(ref _partnerId, value); }
        }

        /// <summary>
        /// Default constructor--needed for Xamarin, I believe
        /// </summary>
        public RegisterAccountViewModel()
        {
            // The typed-in text fields start as empty strings instead of null, so a form bound to
            // a fresh model shows blanks. CountryCode, Country and UserName are not set and stay
            // null, and every flag stays false.
            this.CompanyName = "";
            this.Email = "";
            this.FirstName = "";
            this.LastName = "";
            this.PhoneNumber = "";
            this.Password = "";

            // Set after Password with the same empty value, so a new form starts with both
            // password entries equal.
            this.ConfirmPassword = "";
        }

        /// <summary>
        /// Converts HTTP return values into a view model that can be consumed by the client
        /// </summary>
        /// <param name="vm"></param>
        public RegisterAccountViewModel(global::DeviceCloud.Web.API.Models.RegisterViewModel vm)
        {
            // Copies nineteen values one by one through the setters. vm must not be null, because
            // the first read already dereferences it. Country and PartnerId have no counterpart
            // here and keep their field defaults, null and 0.
            this.CompanyName = vm.CompanyName;
            this.ConfirmPassword = vm.ConfirmPassword;
            this.CountryCode = vm.CountryCode;
            this.Email = vm.Email;
            this.FirstName = vm.FirstName;
            this.IsActive = vm.IsActive;
            this.IsAdmin = vm.IsAdmin;
            this.IsAnnualSubscription = vm.IsAnnualSubscription;
            this.IsEmailEnabled = vm.IsEmailEnabled;
            this.IsPushEnabled = vm.IsPushEnabled;
            this.IsSMSEnabled = vm.IsSMSEnabled;
            this.IsTorbeRenEnabled = vm.IsTorbeRenEnabled;
            this.IsUserEmailEnabled = vm.IsUserEmailEnabled;
            this.IsUserPushEnabled = vm.IsUserPushEnabled;
            this.IsUserSmsEnabled = vm.IsUserSmsEnabled;
            this.LastName = vm.LastName;
            this.Password = vm.Password;
            this.PhoneNumber = vm.PhoneNumber;
            this.UserName = vm.UserName;
        }

        /// <summary>
        /// Converts view model data from the client to the structure that the API expects.
        /// </summary>
        /// <returns></returns>
        public global::DeviceCloud.Web.API.Models.RegisterViewModel ToDataVM()
        {
            // Builds a new API model on every call from exactly the nineteen properties the
            // converting constructor fills, so the two lists mirror each other. A property added
            // to one belongs in the other as well. Country and PartnerId are not sent.
            return new global::DeviceCloud.Web.API.Models.RegisterViewModel()
            {
                CompanyName = this.CompanyName,
                ConfirmPassword = this.ConfirmPassword,
                CountryCode = this.CountryCode,
                Email = this.Email,
                FirstName = this.FirstName,
                IsActive = this.IsActive,
                IsAdmin = this.IsAdmin,
                IsAnnualSubscription = this.IsAnnualSubscription,
                IsEmailEnabled = this.IsEmailEnabled,
                IsPushEnabled = this.IsPushEnabled,
                IsSMSEnabled = this.IsSMSEnabled,
                IsTorbeRenEnabled = this.IsTorbeRenEnabled,
                IsUserEmailEnabled = this.IsUserEmailEnabled,
                IsUserPushEnabled = this.IsUserPushEnabled,
                IsUserSmsEnabled = this.IsUserSmsEnabled,
                LastName = this.LastName,
                Password = this.Password,
                PhoneNumber = this.PhoneNumber,
                UserName = this.UserName
            };
        }

    }
}
