/*
 * Exposes the app's version and build strings from Xamarin.Essentials AppInfo, each prefixed with
 * its label, for data binding.
 */
using System;

using Common.Xamarin.Utils;
using Xamarin.Essentials;

namespace TorbeRen.ViewModels
{
    public class AboutPageViewModel : BaseViewModel
    {

        public string Version { get { return "Version: " + AppInfo.VersionString; } }

        public string Build { get { return "Build: " + AppInfo.BuildString; } }

        public AboutPageViewModel()
        {
        }
    }
}
