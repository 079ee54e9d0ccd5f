/*
 * The library example: registers push on the Android stand-ins, starts the stand-in cloud server,
 * signs in through AuthenticationService and opens the users pages in the host stand-in's text view.
 * Arguments: [user [password]]; the default is the admin of the server's sample data.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using BridaRa.Services;
using BridaRa.ViewModels;
using BridaRa.Views;
using CloudServer;
using Common.DeviceCloud.APIClient;
using Host;
using Plugin.Messaging;
using Xamarin.Forms;

namespace Libraries.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Push runs first, before the server or the host session is started.
            PushExample.Run();

            // The using declaration keeps the server running until Main returns, which is after
            // the console view ends.
            using var server = CloudServerHost.Start();
            var client = DeviceCloudClient.CreateLocalhost();
            Console.WriteLine("Stand-in cloud server on " + client.BaseAddress);

            // The session starts on a placeholder page; only a successful sign-in replaces it with
            // the users page.
            var session = HostSession.Start(() => new Application { MainPage = new ContentPage { Title = "Signing in" } },
                                            typeof(Program).Assembly);
            var auth = new AuthenticationService(client.Api, UserDialogs.Instance, CrossMessaging.Current);
            // DataService and AuthenticationService refer to each other, so the link is completed
            // by assigning auth.DataService once both exist.
            var dataService = new DataService(client.BaseAddress.ToString().TrimEnd('/'), client.Api, auth);
            auth.DataService = dataService;
            var userService = new UserService(client.Api, auth);

            // Arguments are positional: a missing user or password falls back to the sample admin
            // account.
            var user = args.ElementAtOrDefault(0) ?? "admin@harborfoods.example";
            var password = args.ElementAtOrDefault(1) ?? "Admin#2024";
            // Main is not async, so each call waits with GetAwaiter().GetResult(), which rethrows
            // a task's exception as it is.
            var signedIn = auth.GetLoginTokenAsync(user, password).GetAwaiter().GetResult();
            Console.WriteLine($"Sign in as {user}: {(signedIn ? "signed in as " + auth.LoggedInUser.FullName : "refused")}");
            if (signedIn)
            {
                var locations = dataService.GetAllLocations().GetAwaiter().GetResult();
                Console.WriteLine("Locations: " + string.Join(", ", locations.Select(l => l.Name)));
                var devices = dataService.GetDevices(0, 1, true).GetAwaiter().GetResult();
                Console.WriteLine("Devices: " + string.Join(", ", devices.Select(d => d.Name)));

                session.Run(() =>
                {
                    // The first argument is a callback that logs out through DataService and
                    // prints that the signed-in user was deleted.
                    var vm = new UsersPageViewModel(async () => { dataService.Logout(); Console.WriteLine("The signed-in user was deleted; signed out."); }, auth, dataService, userService, UserDialogs.Instance);
                    session.App.MainPage = new NavigationPage(new UsersPage(vm, auth));
                    return 0;
                });
            }
            // The console view runs whether or not sign-in succeeded.
            session.View.RunConsole(Console.In, Console.Out);
        }
    }
}
