// Test-only platform for Xamarin.Forms: runs main-thread work at once and supplies the services
// Application needs, so view models and Application.Properties work outside a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Common.Tests
{
    public static class FormsFixture
    {
        /// <summary>
        /// Guards the one-time setup and the swap of Application.Current.
        /// </summary>
        private static readonly object Gate = new object();

        /// <summary>
        /// Sets the platform once and gives a fresh Application as Application.Current.
        /// </summary>
        private static bool initialized;

        public static Application NewApplication()
        {
            lock (Gate)
            {
                // The platform services and resources provider are registered only once per
                // process, but every call still builds a new Application.
                if (!initialized)
                {
                    initialized = true;
                    Device.PlatformServices = new TestPlatformServices();
                    // Registered before the Application is built because the Application
                    // constructor fetches the system resources provider through DependencyService.
                    DependencyService.Register<ISystemResourcesProvider, TestResources>();
                }
                var app = new Application();
                Application.Current = app;
                return app;
            }
        }

        private class TestResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class TestPlatformServices : IPlatformServices
        {
            /// <summary>
            /// With no invoke required and BeginInvokeOnMainThread running the action inline,
            /// main-thread work runs synchronously on the test thread.
            /// </summary>
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => "Test";
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => null;
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input.GetHashCode().ToString();
            public string GetMD5Hash(string input) => GetHash(input);
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            public IIsolatedStorageFile GetUserStoreForApplication() => null;
            public void OpenUriAction(Uri uri) { }
            /// <summary>
            /// Timers never fire, so code that waits on a timer callback will not advance under
            /// this fixture.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void QuitApplication() { }
        }
    }
}
