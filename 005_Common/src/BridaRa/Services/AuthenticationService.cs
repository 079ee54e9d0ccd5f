/*
 * Signs a user in against the device cloud API and keeps the resulting token and user for the rest
 * of the app. GetLoginTokenAsync posts a password grant and stores the token with a "bearer "
 * prefix. DoLogin then loads the user, refreshes device models through DataService, and either
 * shows the suspension dialog or registers the user with the push hub. Known login errors from the
 * API set the InvalidLogin or PasswordExpired flag and show a dialog instead of throwing. An
 * expired password opens the reset prompt, and OnResult sends the address the user enters to the
 * API. Other services, such as UserService, read Token for every authorized call.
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
    public class AuthenticationService : BaseViewModel, IAuthenticationService
    {
        private readonly IUserDialogs _dialogService;
        private readonly IMessaging _messagingSvc;

        private readonly IDataAPI _api;
        private UserViewModel _loggedInUser;
        private bool _invalidLogin;
        private bool _passwordExpired;

        /// <summary>
        /// Set by GetLoginTokenAsync; AccessToken already carries the "bearer " prefix and Raw
        /// holds the bare token, so callers pass AccessToken as it is.
        /// </summary>
        public TokenVm Token { get; set; }
        /// <summary>
        /// Must be assigned before logging in, because DoLogin calls it unconditionally; a null
        /// value throws after the user has been loaded.
        /// </summary>
        public IDataService DataService { get; set; }
        
        public UserViewModel LoggedInUser
        {
            get => _loggedInUser;
            private set => SetProperty(ref _loggedInUser, value);
        }

        public bool InvalidLogin
        {
            get => _invalidLogin;
            private set => SetProperty(ref _invalidLogin, value);
        }

        public bool PasswordExpired
        {
            get => _passwordExpired;
            private set => SetProperty(ref _passwordExpired, value);
        }

        public AuthenticationService(IDataAPI api, IUserDialogs dialog, IMessaging messaging)
        {
            _api = api;
            _dialogService = dialog;
            _messagingSvc = messaging;
        }

        public async Task<bool> GetLoginTokenAsync(string username, string password)
        {
            try
            {
                // Both flags are cleared first so a retry does not keep the outcome of the
                // previous attempt.
                InvalidLogin = false;
                PasswordExpired = false;

                var loginData = new Dictionary<string, object>
                    {
                        {"grant_type", "password"},
                        {"username", username},
                        {"password", password},
                    
                    };

                // Token is replaced even if DoLogin later fails; the bare value is saved in Raw
                // before the prefix is added.
                Token = await _api.GetToken(loginData);
                Token.Raw = Token.AccessToken;
                Token.AccessToken = "bearer " + Token.AccessToken;
                // Expiry is local time plus the lifetime in seconds, e.g. ExpiresIn 3600 fetched
                // at 10:00 gives 11:00.
                Token.ExpirationDateTime = DateTime.Now.AddSeconds(Token.ExpiresIn);
                return await DoLogin(username);
            }
            catch (ApiException ex)
            {
                // Only errors with a body and one of the two recognized codes are handled here;
                // anything else, including an ApiException without content, is rethrown by the
                // bare throw with its stack trace intact.
                if (ex.HasContent)
                {
                    // A body that is no ApiError, such as an HTML page, leaves apiError null.
                    ApiError apiError = null;
                    try
                    {
                        apiError = JsonConvert.DeserializeObject<ApiError>(ex.Content);
                    }
                    catch (JsonException)
                    {
                    }

                    if (apiError?.Error == Helper.LoginErrorCodes.InvalidLogin)
                    {
                        InvalidLogin = true;
                        // The alert is not awaited, so false is returned while the dialog is still
                        // open.
                        _dialogService.AlertAsync(apiError.ErrorDescription, CommonStringResources.LoginErrorTitle);
                        return false;
                    }
                    if (apiError?.Error == Helper.LoginErrorCodes.PasswordExpired)
                    {
                        // Set before the prompt because RequestPasswordReset picks the
                        // expired-password title from this flag.
                        PasswordExpired = true;
                        RequestPasswordReset(username);
                        return false;
                    }
                }
                throw;
            }
        }

        public void RequestPasswordReset(string email)
        {
            // Shows the prompt and returns at once; the entered address is handled later in
            // OnResult.
            var promptConfig = new PromptConfig()
            {
                Message = CommonStringResources.ForgotEmailMessage,
                Title = PasswordExpired ? CommonStringResources.ExpiredEmailTitle : CommonStringResources.ForgotEmailTitle,
                IsCancellable = true
            };

            promptConfig.OnAction += OnResult;

            // A blank or whitespace email leaves the prompt field empty instead of prefilling it.
            if (!string.IsNullOrWhiteSpace(email))
            {
                promptConfig.Text = email;
            }

            _dialogService.Prompt(promptConfig);
        }

        /// <summary>
        /// Runs as an async void prompt callback, so every failure of the request is caught here
        /// and shown as a generic alert, and nothing reaches a caller. Cancel or blank text sends
        /// nothing.
        /// </summary>
        private async void OnResult(PromptResult promptResult)
        {
            try
            {
                if (promptResult.Ok && !string.IsNullOrWhiteSpace(promptResult.Text))
                {
                    var passwordReset = new PasswordResetVm()
                    {
                        Email = promptResult.Text,
                    };
                    // Sent without the access token, so it works before anyone is signed in.
                    await _api.RequestPasswordReset(passwordReset);
                }   
            }
            catch (Exception)
            {
                _dialogService.Alert(CommonStringResources.GeneralErrorMessage, CommonStringResources.GeneralErrorTitle);
            }
        }
        
        private async Task<bool> DoLogin(string username)
        {
            // The user is loaded first, then device models; both finish before the suspension
            // check.
            await UpdateLoggedInUser(username);
            await this.DataService.UpdateDeviceModelsAsync();

            if (LoggedInUser.Account.IsSuspended)
            {
                ConfirmConfig config = new ConfirmConfig
                {
                    Title = CommonStringResources.AccountSuspensionTitle,
                    Message = CommonStringResources.AccountSuspensionMessage,
                    OkText = CommonStringResources.CallUs,
                    CancelText = CommonStringResources.GoToWebsite
                };
                // The dialog is not awaited: DoLogin returns false right away and the choice is
                // handled in the continuation. Pressing Ok on a device that cannot place calls
                // falls through to opening the website.
                _dialogService.ConfirmAsync(config).ContinueWith((task) =>
                {
                    //If they pressed Ok call our business
                    if (task.Result && _messagingSvc.PhoneDialer.CanMakePhoneCall)
                    {
                        _messagingSvc.PhoneDialer.MakePhoneCall(CommonStringResources.CompanyPhoneNumber);
                    }
                    //Open up the default browser to our website
                    else
                    {
                        Device.OpenUri(new Uri(CommonStringResources.CompanyWebsiteURL));
                    }
                });
                // LoggedInUser and Token stay set for a suspended account; only the false result
                // tells the caller to stop.
                return false;
            }
            //Update the backend DB with the current LoggedInUser
            await PushService.Current.NotificationHubService.UpdateLoggedInUser(LoggedInUser.Id);
            return true;
        }

        /// <summary>
        /// Requires a completed login, since it reuses the current user's username and Token.
        /// </summary>
        public Task UpdateLoggedInUserAsync()
        {
            return UpdateLoggedInUser(LoggedInUser.Username);
        }

        private async Task UpdateLoggedInUser(string username)
        {
            LoggedInUser = (await _api.GetUserByUsername(username, Token.AccessToken)).ToViewModel();
        }
    }
}
