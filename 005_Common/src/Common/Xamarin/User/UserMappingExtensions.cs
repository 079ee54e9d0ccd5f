/*
 * Copies user records field by field in both directions between the server model UserVm and the
 * bindable UserViewModel, mapping nested location and preference lists through their own
 * ToViewModel and ToNetModel extensions. A null input gives null, and a null list stays null
 * instead of becoming empty.
 */
using System.Linq;
using Common.Xamarin.User.Location;
using Common.Xamarin.User.Preferences;
using DeviceCloud.Domain;

namespace Common.Xamarin.User
{
    public static class UserMappingExtensions
    {
        public static UserViewModel ToViewModel(this UserVm netModel)
        {
            if (netModel == null)
            {
                return null;
            }

            // UserViewModel.Edit has no counterpart in UserVm, so it keeps its default of false.
            return new UserViewModel
            {

                AccountId = netModel.AccountId,
                Email = netModel.Email,
                IsAdmin = netModel.IsAdmin,
                Username = netModel.UserName,
                IsSmsEnabled = netModel.IsSMSEnabled,
                IsPushEnabled = netModel.IsPushEnabled,
                IsEmailEnabled = netModel.IsEmailEnabled,
                FirstName = netModel.FirstName,
                LastName = netModel.LastName,
                Password = netModel.Password,
                ConfirmPassword = netModel.ConfirmPassword,
                CountryCode = netModel.CountryCode,
                PhoneNumber = netModel.PhoneNumber,
                Account = netModel.Account,
                UserLocations = netModel.UserLocations?.Select(location => location.ToViewModel()).ToList(),
                UserPreferences = netModel.UserPreferences?.Select(preference => preference.ToViewModel()).ToList(),
                Id = netModel.Id
            };
        }

        public static UserVm ToNetModel(this UserViewModel user)
        {
            if (user == null)
            {
                return null;
            }

            // Edit is not carried back; Password and ConfirmPassword are, so both reach the server
            // model.
            return new UserVm
            {
                AccountId = user.AccountId,
                Email = user.Email,
                IsAdmin = user.IsAdmin,
                UserName = user.Username,
                IsSMSEnabled = user.IsSmsEnabled,
                IsPushEnabled = user.IsPushEnabled,
                IsEmailEnabled = user.IsEmailEnabled,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Password = user.Password,
                ConfirmPassword = user.ConfirmPassword,
                CountryCode = user.CountryCode,
                PhoneNumber = user.PhoneNumber,
                Account = user.Account,
                UserLocations = user.UserLocations?.Select(location => location.ToNetModel()).ToList(),
                UserPreferences = user.UserPreferences?.Select(preference => preference.ToNetModel()).ToList(),
                Id = user.Id
            };
        }
    }
}
