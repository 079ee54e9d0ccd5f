/*
 * Declares the login contract: a token request that reports success as a bool, a password reset, a
 * refresh of the logged-in user, and the token, data service and login-state flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.DeviceCloud.APIClient;
using Common.DeviceCloud.APIClient.Models;
using DeviceCloud.Domain;
using Common.Xamarin;
using Common.Xamarin.User;
using Common.Xamarin.Utils;
using Newtonsoft.Json;
using Refit;
using Xamarin.Forms;
using Common.Push;
using Plugin.Messaging;
using Common.Xamarin.Services;

namespace BridaRa.Services
{
    public interface IAuthenticationService
    {
        Task<bool> GetLoginTokenAsync(string username, string password);
        /// <summary>
        /// Returns void, so callers can neither await it nor see whether it failed.
        /// </summary>
        void RequestPasswordReset(string email);
        Task UpdateLoggedInUserAsync();
        TokenVm Token { get; set; }
        IDataService DataService { get; set; }
        UserViewModel LoggedInUser { get; }
        bool InvalidLogin { get; }
        bool PasswordExpired { get; }
    }
}
