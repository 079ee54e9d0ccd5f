/*
 * Keeps a push-notification registration in step with the current device token and logged-in user
 * id. UpdateToken and UpdateLoggedInUser store their value, then both run one shared update step.
 * That step drops any earlier registration, then registers the handle with the user id as its one
 * tag, but only when both are set. Subclasses supply Register and Unregister.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Push
{
    public abstract class NotificationHubService
    {
        /// <summary>
        /// One slot, so only one unregister/register pair runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _updateRegistrationSemaphore = new SemaphoreSlim(1);
        private long? _userId;

        protected abstract void Register(object registerHandle, string[] tags);
        protected abstract void Unregister();

        protected object RegisterHandle { private get; set; }

        public async Task UpdateToken(object token)
        {
            RegisterHandle = token;
            await UpdateRegistrationAsync();
        } 

        public async Task UpdateLoggedInUser(long? userId)
        {
            _userId = userId;
            await UpdateRegistrationAsync();
        }

        private async Task UpdateRegistrationAsync()
        {
            _updateRegistrationSemaphore.Wait();
            await Task.Run(() =>
           {
               try
               {
                   try
                   {
                       // Failures are ignored so that having nothing to unregister doesn't block
                       // the new registration.
                       Unregister();
                   }
                   catch (Exception)
                   {
                       //ignored
                   }


                   // With a null user id, as after logout, the step only unregisters.
                   if (_userId.HasValue && RegisterHandle != null)
                   {
                       var tags = new[]{_userId?.ToString()};
                       Register(RegisterHandle, tags);
                   }
               }
               catch (Exception)
               {
               }

               // Reached even when Register throws, because the outer catch swallows the
               // exception.
               _updateRegistrationSemaphore.Release();

            });
        }
    }
}
