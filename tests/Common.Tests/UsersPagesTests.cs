/*
 * Drives user-form validation and the users list through their view models with no services
 * attached. Each form starts from valid defaults with one field changed. The save command is run,
 * and the single alert it raises is compared with the expected resource text. The list test sets
 * the full user collection, then checks the filtered view as the segment and search term change.
 */
using System.Collections.ObjectModel;
using System.Linq;
using BridaRa.ViewModels;
using Common.Xamarin;
using Common.Xamarin.User;
using Xunit;

namespace Common.Tests
{
    public class UsersPagesTests
    {
        /// <summary>
        /// Records the alerts raised during a test; it is installed again in the constructor, so it
        /// starts empty for every test.
        /// </summary>
        private readonly RecordingDialogs _dialogs;

        public UsersPagesTests()
        {
            FormsFixture.NewApplication();
            _dialogs = RecordingDialogs.Install();
        }

        /// <summary>
        /// Every default argument passes validation, so each caller changes only the field under
        /// test.
        /// </summary>
        private static AddEditUserPageViewModel Form(string password, string confirm, string email = "ann@example.com",
            string phone = "5551234567", string countryCode = "+1", string firstName = "Ann")
        {
            var viewModel = new AddEditUserPageViewModel(null, null, null, null, new UserViewModel());
            var user = viewModel.SelectedUser;
            user.FirstName = firstName;
            user.LastName = "Lee";
            user.Email = email;
            user.Password = password;
            user.ConfirmPassword = confirm;
            user.PhoneNumber = phone;
            user.CountryCode = countryCode;
            return viewModel;
        }

        private string SaveAndGetMessage(AddEditUserPageViewModel viewModel)
        {
            viewModel.EditSaveCommand.Execute(null);
            // Single fails the test if the save raised no alert or more than one.
            var alert = _dialogs.Alerts.Single();
            // Validation alerts carry the rule's text as the title.
            return alert.Title;
        }

        /// <summary>
        /// Each row breaks one rule and keeps the others valid. "ab1!" has four characters and
        /// fails the length rule, while "abc12!" has six and passes. The rows lacking a digit, a
        /// special character or a letter each trip only that rule. The row with both passwords
        /// empty expects the missing-password message, so that check reports ahead of the missing
        /// confirmation.
        /// </summary>
        [Theory]
        [InlineData("", "abc12!", "abc12!", nameof(CommonStringResources.FirstNameError))]
        [InlineData("Ann", "", "", nameof(CommonStringResources.PasswordError))]
        [InlineData("Ann", "abc12!", "", nameof(CommonStringResources.ConfirmError))]
        [InlineData("Ann", "ab1!", "ab1!", nameof(CommonStringResources.PasswordLengthError))]
        [InlineData("Ann", "abcdef!", "abcdef!", nameof(CommonStringResources.PasswordNumberError))]
        [InlineData("Ann", "abc123", "abc123", nameof(CommonStringResources.PasswordSpecialCharError))]
        [InlineData("Ann", "123456!", "123456!", nameof(CommonStringResources.PasswordLetterError))]
        [InlineData("Ann", "abc12!", "abc12?", nameof(CommonStringResources.MatchingPassword))]
        public void NameAndPasswordRulesStopTheSave(string firstName, string password, string confirm, string resourceKey)
        {
            var viewModel = Form(password, confirm, firstName: firstName);

            // nameof ties each key to its generated resource property, so renaming a resource
            // breaks the build instead of making the lookup return nothing.
            Assert.Equal(CommonStringResources.ResourceManager.GetString(resourceKey), SaveAndGetMessage(viewModel));
        }

        [Fact]
        public void EmailMustBeValid()
        {
            Assert.Equal(CommonStringResources.EmailFormatMessage, SaveAndGetMessage(Form("abc12!", "abc12!", email: "ann@")));
        }

        [Fact]
        public void NorthAmericanPhoneNeedsTenDigitsOtherCodesDoNot()
        {
            // With the default +1 code, seven digits with a hyphen are rejected.
            Assert.Equal(CommonStringResources.PhoneFormatMessage, SaveAndGetMessage(Form("abc12!", "abc12!", phone: "555-1234")));

            // Cleared so that the second save's alert is the only one Single sees.
            _dialogs.Alerts.Clear();
            // A four-digit number under +49 passes the phone rule, so whatever alert is raised is
            // a different one.
            Assert.NotEqual(CommonStringResources.PhoneFormatMessage, SaveAndGetMessage(Form("abc12!", "abc12!", phone: "1234", countryCode: "+49")));
        }

        [Fact]
        public void CensoredPasswordSkipsThePasswordRules()
        {
            // An empty confirmation would fail the confirm rule, so the expected alert shows that
            // the password rules were not applied to the censored value.
            var viewModel = Form(CommonStringResources.CensoredPassword, "");

            // Validation passes, so the save itself runs and fails on the missing services.
            Assert.Equal(CommonStringResources.RequestError_Unexpected_Title, SaveAndGetMessage(viewModel));
        }

        [Fact]
        public void UsersListFiltersBySegmentAndSearch()
        {
            var viewModel = new UsersPageViewModel(null, null, null, null, Acr.UserDialogs.UserDialogs.Instance);
            viewModel.AllUsers = new ObservableCollection<UserViewModel>
            {
                new UserViewModel { FirstName = "Joanne", LastName = "Smith", Email = "jo@example.com", IsAdmin = true },
                new UserViewModel { FirstName = "Bob", LastName = "Annis", Email = "bob@example.com" },
                new UserViewModel { FirstName = "Carl", LastName = "Ray", Email = "carl@example.com" }
            };

            viewModel.SearchTerm = "ANN";
            // The search ignores case and matches either name: "ANN" hits Joanne's first name and
            // Annis's last name. Results keep the order of AllUsers.
            Assert.Equal(new[] { "Joanne Smith", "Bob Annis" }, viewModel.Users.Select(u => u.FullName));

            viewModel.SelectedSegment = 1;
            // Segment 1 keeps only admins, and the search term still applies.
            Assert.Equal(new[] { "Joanne Smith" }, viewModel.Users.Select(u => u.FullName));

            viewModel.SelectedSegment = 2;
            viewModel.SearchTerm = "zzz";
            Assert.True(viewModel.NoMatchesFound);

            viewModel.SearchTerm = "";
            // An empty term shows the whole segment; segment 2 holds the non-admins.
            Assert.Equal(new[] { "Bob Annis", "Carl Ray" }, viewModel.Users.Select(u => u.FullName));
        }
    }
}
