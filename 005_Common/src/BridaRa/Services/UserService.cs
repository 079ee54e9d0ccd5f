/*
 * Wraps the device cloud user endpoints for admin screens, converting between API models and
 * UserViewModel with ToViewModel and ToNetModel. Every call reads the access token from the
 * authentication service at call time, so a token from a later login is used automatically. While
 * Token is null, every call throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Common.Xamarin.Utils;
using Common.DeviceCloud.APIClient;
using Common.Xamarin.User;

namespace BridaRa.Services
{

    public class UserService
    {
        private readonly IDataAPI _api;
        private readonly IAuthenticationService _authSvc;

        public UserService(IDataAPI api, IAuthenticationService _authService)
        {
            _api = api;
            _authSvc = _authService; 
        }

        public async Task<List<UserViewModel>> GetAllUsers()
        {
            var users = await _api.GetAllUsers(_authSvc.Token.AccessToken);
            return users.Select(user => user.ToViewModel()).ToList();
        } 

        public async Task<UserViewModel> GetUserByUsername(string username)
        {
            var user = await _api.GetUserByUsername(username, _authSvc.Token.AccessToken);
            return user.ToViewModel();
        }

        public async Task<UserViewModel> GetUser(long id)
        {
            var user = await _api.GetUser(id, _authSvc.Token.AccessToken);
            return user.ToViewModel();
        }

        /// <summary>
        /// Returns the API task directly instead of awaiting it; failures surface to whoever awaits
        /// the result.
        /// </summary>
        public Task AddNewUser(UserViewModel user)
        {
            return _api.AddNewUser(user.ToNetModel(), _authSvc.Token.AccessToken);
        }

        public async Task EditUser(UserViewModel user)
        {
            await _api.EditUser(user.ToNetModel(), _authSvc.Token.AccessToken);
        }

        public async Task DeleteUser(long id)
        {
            await _api.DeleteUser(id, _authSvc.Token.AccessToken);
        }

        /// <summary>
        /// Makes the same request as GetUserByUsername.
        /// </summary>
        public async Task<UserViewModel> GetCurrentUser(string userName)
        {
            return await GetUserByUsername(userName);
        }
    }
}
