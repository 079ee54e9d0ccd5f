/*
 * Stand-in for the Xamarin.Essentials members the code calls. MainThread hands actions to the
 * Xamarin.Forms platform's main thread; AppInfo reads the version of the package assembly, which a
 * host sets to its start program's assembly (the entry assembly when unset).
 */
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }

    public static class AppInfo
    {
        /// <summary>The assembly whose version stands for the installed package's.</summary>
        public static Assembly PackageAssembly { get; set; }

        private static Version PackageVersion => (PackageAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(0, 0, 0, 0);

        public static string Name => (PackageAssembly ?? Assembly.GetEntryAssembly())?.GetName().Name;

        /// <summary>Major.minor.build, like a package's version name.</summary>
        public static string VersionString => PackageVersion.ToString(3);

        /// <summary>The revision number, like a package's build number.</summary>
        public static string BuildString => Math.Max(PackageVersion.Revision, 0).ToString();
    }
}
